/*
 * Computes an employee's overtime for a date range and splits it into 50%, 100% and holiday (SW)
 * amounts. Nadgodziny cuts the range into sub-periods wherever the calendar's overtime settings
 * change. For each sub-period it either sums overtime zones that were entered by hand or
 * calculates overtime. Calculation first derives daily overtime day by day. Unless only daily mode
 * is set, it then compares the period's corrected work time with the period norm, balances the
 * excess against the daily amounts and distributes what remains by the calendar's settlement rule.
 * The zone definition fields are valid only during a Nadgodziny call. An optional session service
 * can override the daily norm, the absence norm and the period base.
 */
namespace dorbenor.timetracking.place.Nadgodziny
{
    using Soneta.Business;
    using Soneta.Kadry;
    using Soneta.Tools;
    using Soneta.Types;
    using System;
    using System.Linq;
    using Soneta.Kalend;
    using System.Diagnostics;
    using Microsoft.Extensions.DependencyInjection;
    using dorbenor.timetracking.place.NadgodzinyOkres;

    /// <summary>
    /// Holds a KalkulatorPracy for the employee and reads plan, work days and zones through it.
    /// Each call to Nadgodziny is self-contained apart from TrybRozliczania and the resolved
    /// service.
    /// </summary>
    public class KalkulatorNadgodzin : ModuleBase, ISessionable
    {
        /// <summary>
        /// The four zone definition fields are assigned at the start of Nadgodziny and set back to
        /// null in its finally block. CzytajNadgodziny and NadgodzinyDobowe index days with them,
        /// so those helpers depend on being reached through Nadgodziny.
        /// </summary>
        private DefinicjaStrefy _s100;
        private DefinicjaStrefy _s50;
        /// <summary>
        /// Resolved once per instance from the session. When it is null, every norm and base comes
        /// from the built-in algorithms.
        /// </summary>
        private readonly IKalkulatorNadgodzinService? _service;
        private DefinicjaStrefy _sPns;
        private DefinicjaStrefy _sSw;
        /// <summary>
        /// Cut-off used only in the older holiday deduction of NormaTygodniowa2004. Weeks whose
        /// clipped part starts before it deduct at most one holiday; later weeks use a limit of
        /// 999, which in practice means no limit.
        /// </summary>
        private static readonly Date zniesienieLimtuŚwiąt = new Date(2006, 12, 1);

        public KalkulatorNadgodzin(KalkulatorPracy pracaKalkulatorPracy) : base(pracaKalkulatorPracy.Pracownik, pracaKalkulatorPracy.Log, "Kalendarz")
        {
            Praca = pracaKalkulatorPracy;
            // Praca must be assigned on the line above first, because LoadService reads Session,
            // which resolves through Praca.Pracownik.
            _service = LoadService();
        }

        public KalkulatorNadgodzin(Pracownik pracownik, Soneta.Business.Log log) : base(pracownik, log, "Kalendarz")
        {
            // Log here is the base-class log that the base constructor has already set, so both
            // calculators write to the same log.
            Praca = new KalkulatorPracy(pracownik, Log);
            _service = LoadService();
        }

        /// <summary>
        /// Pełny runs both the daily and the periodic stage. TylkoDobowe returns after the daily
        /// stage. TylkoOkresowe makes CzytajNadgodziny return zero and makes LiczNadgodziny return
        /// the periodic result minus the daily amounts. Pełny is the first member, so it is the
        /// default of TrybRozliczania.
        /// </summary>
        public enum TrybRozliczaniaNadgodzin
        {
            Pełny,
            TylkoDobowe,
            TylkoOkresowe
        }

        /// <summary>
        /// The calendar's balancing setting is turned into text and split on '_'. Each recognised
        /// term (50, 100, SW) caps its category with Bilansuj, in the order the terms appear, and
        /// uses up doRozliczenia; any other term is ignored. Example with terms 50 then 100: n50
        /// 3h, n100 2h and doRozliczenia 4h become n50 3h (1h left), then n100 1h (0 left).
        /// </summary>
        private ZestawienieNadgodzin Bilansowanie(Kalendarz kalendarz, ZestawienieNadgodzin dobowe, ref Time doRozliczenia)
        {
            Log.WriteLine("Bilansowanie nadgodzin...");
            using (Log.IncrementIndent())
            {
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.Bilansowanie);
                Log.WriteLine("Do rozliczenia: {0}", doRozliczenia);
                foreach (var term in kalendarz.Nadgodziny.Bilansowanie.ToString().Split('_'))
                    switch (term)
                    {
                        case "50":
                            Bilansuj(ref dobowe.n50, ref doRozliczenia);
                            break;

                        case "100":
                            Bilansuj(ref dobowe.n100, ref doRozliczenia);
                            // After the 100% amount is capped, the daily-100 figure is refreshed
                            // from it so the two stay consistent.
                            dobowe.n100Doba = dobowe.N100;
                            break;

                        case "SW":
                            Bilansuj(ref dobowe.nSW, ref doRozliczenia);
                            break;
                    }

                Log.WriteLine("Po bilansowaniu: {0}", dobowe);
                return dobowe;
            }
        }

        /// <summary>
        /// Keeps nadgodz only up to the current limit and lowers the limit by what was kept. This
        /// differs from PopTime: here a smaller nadgodz is left untouched. For example, nadgodz 5h
        /// with limit 3h gives nadgodz 3h and limit 0; nadgodz 2h with limit 3h leaves nadgodz 2h
        /// and limit 1h.
        /// </summary>
        private static void Bilansuj(ref Time nadgodz, ref Time limit)
        {
            if (nadgodz < limit)
            {
                limit = limit - nadgodz;
            }
            else
            {
                nadgodz = limit;
                limit = Time.Zero;
            }
        }

        /// <summary>
        /// Used when the calendar does not calculate overtime. It only adds up the 50%, 100% and SW
        /// zones already entered for each day of the period. In TylkoOkresowe mode it returns an
        /// empty summary without reading anything.
        /// </summary>
        private ZestawienieNadgodzin CzytajNadgodziny(FromTo okres)
        {
            Log.WriteLine("Wyliczanie nadgodzin: wyłączone");
            Log.WriteLine("Tylko nadgodziny wg stref 'Nadgodziny 50', 'Nadgodziny 100' i 'Nadgodziny SW'");
            Log.WriteLine("Tryb rozliczania: " + TrybRozliczania.ToString());
            ZestawienieNadgodzin wynik = new ZestawienieNadgodzin();
            if (TrybRozliczania == TrybRozliczaniaNadgodzin.TylkoOkresowe)
            {
                Log.WriteLine("W trybie '" + TrybRozliczania.ToString() + "' nadgodziny nie są odcztywane ze stref");
                return wynik;
            }

            // Loads the whole period at once before the per-day indexer is used in the loop.
            Praca.LoadOkres(okres);
            foreach (var date in okres)
            {
                var dt = Praca[date];
                Praca.Test(dt, okres);

                Time t = dt[_s50]; //N 50
                // Time.Empty marks a day without that zone, so an entered zone of zero length is
                // still added.
                if (t != Time.Empty)
                {
                    wynik.n50 += t;
                    Log50(date, t);
                }

                t = dt[_s100]; //N 100
                if (t != Time.Empty)
                {
                    wynik.n100 += t;
                    Log100(date,t);
                }
                
                t = dt[_sSw]; //N SW
                if (t != Time.Empty)
                {
                    wynik.nSW += t;
                }
            }

            return wynik;
        }

        /// <summary>
        /// Full calculation for one sub-period. It computes daily overtime, then the period norm
        /// and corrected base. It balances the excess of base over norm against the daily amounts,
        /// removes time settled elsewhere, and distributes the rest with Rozliczanie. The
        /// settlement mode decides how much of this runs and what is returned.
        /// </summary>
        private ZestawienieNadgodzin LiczNadgodziny(PracHistoria ph, Kalendarz kalendarz, FromTo okres, bool b2003)
        {
            Log.WriteLine("Wyliczanie nadgodzin: włączone");
            Log.WriteLine("Okres: {0}", okres);
            Log.WriteLine("100% tylko w nocy i w święta: {0}", b2003);
            Log.WriteLine("Tryb rozliczania: " + TrybRozliczania.ToString());
            Log.WriteLine("Dobowe miesięcznie: " + kalendarz.Nadgodziny.DoboweMiesiecznie.ToString());
            Log.WriteLine("Świąteczne miesięcznie: " + kalendarz.Nadgodziny.SwiateczneMiesiecznie.ToString());
            Log.WriteLine("Nieujemne bilansowanie okresowe: " + kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe.ToString());

            ZestawienieNadgodzin dobowe = NadgodzinyDobowe(ph, kalendarz, okres, b2003);
            
            if (TrybRozliczania == TrybRozliczaniaNadgodzin.TylkoDobowe)
            {
                // In daily-only mode, holiday overtime is kept only when the calendar settles
                // holiday hours monthly.
                if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie)
                {
                    dobowe.nSW = Time.Zero;
                }

                return dobowe;
            }

            Time norma = Norma(ph, kalendarz, okres);
            Time podstawa = Podstawa(ph, kalendarz, okres, dobowe, out Time bezdopłaty);

            // Starts at zero and is decreased by every NP_ zone in the period, so adding it below
            // lowers the base by the total NP_ time.
            Time np = Time.Zero;
            foreach (Date d in okres)
            {
                Dzien dr = Praca[d];
                Praca.Test(dr, okres);
                if (dr.Count(x => x.Definicja.Kod == "NP_") > 0)
                {
                    np -= dr.Where(x => x.Definicja.Kod == "NP_").Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
                }
            }
            podstawa += np;
            
            var wynik = dobowe;

            // Norma returns Time.Empty when the calendar has no periodic algorithm. The periodic
            // stage is then skipped and the daily result is kept as it is.
            if (norma != Time.Empty)
            {
                // Only work above the period norm can be overtime. For example, base 180h and norm
                // 168h give 12h; a base below the norm gives zero.
                Time doRozliczenia = podstawa > norma ? podstawa - norma : Time.Zero;
                wynik = Bilansowanie(kalendarz, wynik, ref doRozliczenia);
                // Time worked without an overtime surcharge is taken off after balancing and is
                // floored at zero.
                doRozliczenia = doRozliczenia > bezdopłaty ? doRozliczenia - bezdopłaty : Time.Zero;
                // Each helper caps its own amount at the value before this subtraction, not at
                // what remains after the other, so the result can drop below zero. Rozliczanie
                // then adds nothing, because it acts only on a positive amount.
                doRozliczenia = doRozliczenia - DoRozliczenia(okres, doRozliczenia) - DoWDniaWolena(okres, doRozliczenia);
                wynik = Rozliczanie(kalendarz, wynik, doRozliczenia, b2003);
            }

            // Only TylkoOkresowe goes on past this point; the other modes return the combined
            // daily and periodic result.
            if (TrybRozliczania != TrybRozliczaniaNadgodzin.TylkoOkresowe)
            {
                return wynik; //jeśli nie ma przeliczania nadgodzin okresowych to wyjscie z funkcji
            }

            if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie) //jeśli nadgodziny świąteczne nie są przeliczane to nie są odejmowane z 100%
            {
                dobowe.nSW = Time.Zero;
            }

            // Removes the daily part so that only the periodic overtime of the sub-period remains.
            wynik -= dobowe;

            if (!kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe) //ujemne są pamiętane - czyli mogą się wyzerować w następnym okresie
            {
                return wynik; //jeśli ujemnych nie przecinamy to wyjście
            }

            //na koniec cięcie ujemnych okresowych
            if (wynik.N50 < Time.Zero)
            {
                // Negative periodic amounts are set to zero one by one, so each category is cut
                // independently of the others.
                wynik.n50 = Time.Zero;
            }

            if (wynik.N100 < Time.Zero)
            {
                wynik.n100 = Time.Zero;
            }

            if (wynik.n100Doba < Time.Zero)
            {
                wynik.n100Doba = Time.Zero;
            }

            if (wynik.NSW < Time.Zero)
            {
                wynik.nSW = Time.Zero;
            }

            return wynik;
        }

        /// <summary>
        /// Adds up, day by day, the NP time that Tools reports as settled daily. The sum is capped
        /// at doRozliczenia, so the caller never subtracts more than it has.
        /// </summary>
        private Time DoRozliczenia(FromTo okres, Time doRozliczenia)
        {
            Time p = Time.Zero;
            Praca.LoadOkres(okres);
            foreach (Date d in okres)
            {
                Dzien dz = Praca[d];
                p += Tools.GetNPTimeRozliczeniaDobowe(dz, Praca.Pracownik.Session);
            }

            return p > doRozliczenia ? doRozliczenia : p;
        }

        /// <summary>
        /// For every day whose plan type is not a normal working day, adds up the employee's
        /// entered work-day zones that are counted (Wchodzi) and are not coded NP. The total is
        /// capped at doRozliczenia. Example: 6h on a Saturday and 4h on a holiday give 10h, reduced
        /// to 7h if only 7h are to be settled.
        /// </summary>
        private Time DoWDniaWolena(FromTo okres, Time doRozliczenia)
        {
            Time p = Time.Zero;
            Praca.LoadOkres(okres);
            foreach (Date d in okres)
            {
                if (Praca[d].Definicja.Typ != TypDnia.Normalny)
                {
                    var dzienPracy = Praca.Pracownik.DniPracy[d];
                    if (dzienPracy != null)
                    {
                        foreach (var dp in dzienPracy.Strefy)
                        {
                            if (dp.Definicja.Kod != "NP" && dp.Definicja.Wchodzi)
                            {
                                p = p + dp.Czas;
                            }
                        }
                    }
                }
            }

            return p > doRozliczenia ? doRozliczenia : p;
        }

        /// <summary>
        /// Asks the session for an IKalkulatorNadgodzinService and logs its type when one is
        /// registered. The result may be null.
        /// </summary>
        private IKalkulatorNadgodzinService? LoadService()
        {
            var result = Session.GetService<IKalkulatorNadgodzinService>();
            if (result != null)
            {
                Log.WriteLine(CoreTools.TranslateIgnore("Załadowano serwis: {0}"), result.GetType().AssemblyQualifiedName);
            }

            return result;
        }

        /// <summary>
        /// Podstawowa funkcja wyliczająca nadgodziny.
        /// </summary>
        /// <param name="okres">Okres za który wyliczamy.</param>
        /// <returns>Struktura z trzema liczbami typu <see cref="Time"/>: ilościami nadgodzin 50, 100 i SW.</returns>
        /// <exception cref="BusException">Wyjątki biznesowe podczas wykonania</exception>
        public ZestawienieNadgodzin Nadgodziny(FromTo okres)
        {
            // The finally block clears the zone definitions even when a BusException is thrown, so
            // no stale definitions stay in the instance between calls.
            try
            {
                Log.WriteLine("-----------------------------------------------------------------------");
                Log.WriteLine("Dopłaty do nadgodzin za okres: {0}", okres);
                using (Log.IncrementIndent())
                {
                    // The calendar from the history row valid at the end of the whole range is
                    // used for the log and, below, for the daily 100% configuration of every
                    // sub-period.
                    var kalendarz = Pracownik.Historia[okres.To].Etat.Kalendarz;
                    Log.WriteLine("Kalendarz: {0}", kalendarz.Nazwa);

                    _s50 = Module.DefinicjeStref[Soneta.Kalend.DefinicjaStrefy.N50];
                    _s100 = Module.DefinicjeStref[Soneta.Kalend.DefinicjaStrefy.N100];
                    _sSw = Module.DefinicjeStref[Soneta.Kalend.DefinicjaStrefy.NSW];
                    // Looked up by code with FirstOrDefault, so it is null when no zone has that
                    // code.
                    _sPns = Module.DefinicjeStref.WgKodu["PNS"].FirstOrDefault();

                    // Sub-periods change only where the calendar's overtime settings differ; see
                    // OkresyNaliczania.
                    var podokresy = OkresyNaliczania(okres);
                    var result = ZestawienieNadgodzin.Zero;
                    foreach (var period in podokresy)
                    {
                        Log.WriteLine("Nadgodziny za podokres: {0} -------------------------", period);
                        using (Log.IncrementIndent())
                        {
                            // Each sub-period uses the history row and calendar valid at its own
                            // last day.
                            var ph = Pracownik[period.To];
                            var kalendarzPodokresu = ph.Etat.Kalendarz;
                            Log.WriteLine("Kalendarz: {0}", kalendarzPodokresu);
                            var dobowe100 = KalendModule.GetInstance(kalendarz).Config.Nadgodziny.Dobowe100;
                            // True when the sub-period ends on or after the fixed cut-off year and
                            // the module configuration does not enable daily 100%. When true,
                            // daily 50% overtime has no limit and DobowePowyżej1Roku settles
                            // everything at 50%.
                            var b2003 = period.To >= new Date(2003, 1, 1) && !dobowe100;
                            ZestawienieNadgodzin nadgodz = kalendarzPodokresu.Nadgodziny.Rozliczaj
                                ? LiczNadgodziny(ph, kalendarzPodokresu, period, b2003)
                                : CzytajNadgodziny(period);
                            // Sub-period results are added, so the total is the sum of independent
                            // calculations.
                            result += nadgodz;
                            Log.WriteLine("Nadgodziny: {0}", nadgodz);
                        }
                    }

                    Log.WriteLine("Razem nadgodziny: {0}", result);
                    return result;
                }
            }
            finally
            {
                _s50 = null;
                _s100 = null;
                _sSw = null;
                _sPns = null;
            }
        }

        /// <summary>
        /// Funkcja zachowana dla kompatybilności - działa jak <see cref="Nadgodziny(Soneta.Types.FromTo)"/> - drugi argument jest ignorowany.
        /// </summary>
        /// <param name="okres">Okres za który wyliczamy.</param>
        /// <returns>Struktura z trzema liczbami typu <see cref="Soneta.Types.Time"/>: ilościami nadgodzin 50, 100 i SW.</returns>
        public ZestawienieNadgodzin Nadgodziny(FromTo okres, Time przeniesienie)
        {
            // Kept for existing callers; the carry-over argument plays no part in the result.
            return Nadgodziny(okres);
        }

        /// <summary>
        /// Asks NocneWylicz for the night overtime of a single day and caps it at the current 50%
        /// amount, so no more can move to 100% than exists. Zero or empty night time gives zero.
        /// For example, night 3h with n50 2h gives 2h.
        /// </summary>
        private static Time NocneNadgodziny(Date date, Time n50, Pracownik prac)
        {
            var nocW = NocneWylicz.NocneNadgodziny(new FromTo(date, date), prac);
            return Time.ZeroOrEmpty(nocW) ? Time.Zero : nocW > n50 ? n50 : nocW;
        }

        /// <summary>
        /// Builds daily overtime for every day of the sub-period. Days with entered 50%, 100% or SW
        /// zones take those values. Other days are calculated from their work time, the daily norm,
        /// the NDO time and the day type. Finally each day's overtime is reduced by the PNS zone,
        /// and the days are added together.
        /// </summary>
        private ZestawienieNadgodzin NadgodzinyDobowe(PracHistoria ph, Kalendarz kalendarz, FromTo okres, bool b2003)
        {
            Log.WriteLine("Wyliczanie nadgodzin dobowych...");
            using (Log.IncrementIndent())
            {
                // Provides the Saturday settlement setting used for non-working days below.
                var config = new TimeTrackinPlaceConfig(ph.Session);

                // Nocne100 moves night hours out of 50% into 100%. PriorytetDobowychWDniWolne
                // changes how carry-overs apply on free days. The 50% limit is used only when
                // b2003 is false.
                var nocne100 = Module.Config.Nadgodziny.Nocne100;
                var priorytetDob = Module.Config.Nadgodziny.PriorytetDobowychWDniWolne;
                var limit = kalendarz.Nadgodziny.Nadgodz50;
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.AlgorytmDobowa);
                Log.WriteLine("Norma dobowa: {0}", ph.Etat.NormaDobowa);
                if (!b2003)
                {
                    Log.WriteLine("Limit nadgodzin 50%: {0}", limit);
                }

                Log.WriteLine("Nocne zawsze 100%: {0}", nocne100);
                var result = new ZestawienieNadgodzin();

                // With no daily algorithm, no day is read or calculated and all daily amounts stay
                // zero.
                if (kalendarz.Nadgodziny.AlgorytmDobowa != AlgorytmNorma.Brak)
                {
                    Praca.LoadOkres(okres);
                    foreach (Date date in okres)
                    {
                        Dzien dzien = Praca[date];
                        Praca.Test(dzien, okres);

                        Time t50 = dzien[_s50]; //N 50
                        if (t50 != Time.Empty)
                        {
                            result.n50 += t50;
                            Log50(date, t50);
                        }

                        Time t100 = dzien[_s100]; //N 100
                        if (t100 != Time.Empty)
                        {
                            result.n100 += t100;
                            Log100(date, t100);
                        }

                        Time tSw = dzien[_sSw]; //N SW
                        if (tSw != Time.Empty)
                        {
                            result.nSW += tSw;
                            LogSW(date, tSw);
                        }

                        // Calculation runs only for days that are not tagged with a
                        // ZestawieniePracy and have none of the three overtime zones, so entered
                        // zones always take precedence over calculated ones.
                        if (!(dzien.Tag is ZestawieniePracy) && t50 == Time.Empty && t100 == Time.Empty && tSw == Time.Empty)
                        {
                            var ndo = ToolsNdo.GetNdoTime(dzien, Praca.Pracownik.Session);
                            var czasDnia = dzien.Czas;
                            // ZWP zones are added to the day's time, and below NP_ zones are taken
                            // off it, before the norm is compared.
                            var zwp = dzien.Count(x => x.Definicja.Kod == "ZWP") > 0
                                ? dzien.Where(x => x.Definicja.Kod == "ZWP")
                                    .Aggregate(Time.Zero, (czas, t0) => czas + t0.Czas)
                                : Time.Zero;

                            czasDnia += zwp;

                            var npzw = dzien.Count(x => x.Definicja.Kod == "NP_") > 0
                                ? dzien.Where(x => x.Definicja.Kod == "NP_")
                                    .Aggregate(Time.Zero, (czas, t0) => czas + t0.Czas)
                                : Time.Zero;
                            czasDnia -= npzw;

                            // Net day adjustment: carried in, minus carried out, minus time not
                            // counted toward overtime, minus time without a surcharge.
                            var waga = dzien.ZPrzeniesienia - dzien.DoPrzeniesienia - dzien.NiewliczaneDoNadgodzin -
                                dzien.BezDopłatyDoNadgodzin;

                            Time normaDobowa = Time.Empty;

                            // On a free day with daily priority, the adjustment is applied only
                            // when it is negative and larger than the day's norm, and only the
                            // part beyond the norm is applied. For example, norm 8h and adjustment
                            // -10h add -2h; an adjustment of -5h is ignored. The computed norm is
                            // reused in the working-day branch.
                            if (dzien.Definicja.Typ == TypDnia.Wolny && priorytetDob)
                            {
                                normaDobowa = WyliczNormęDobową(ph, kalendarz, date, dzien);
                                if (-waga > normaDobowa)
                                {
                                    czasDnia += (normaDobowa + waga);
                                }
                            }
                            else
                            {
                                czasDnia += waga;
                            }

                            // A negative day time after adjustments is treated as a data error and
                            // stops the whole calculation.
                            if (czasDnia < Time.Zero)
                            {
                                throw new BilansowanieCzasuDzieńException(date, Praca.Pracownik);
                            }

                            ZestawienieNadgodzin nadgodzin = new ZestawienieNadgodzin();

                            // For every non-working day, the time computed above is discarded.
                            // Only the NP zones entered in the employee's work day count, and a
                            // day without such an entry yields nothing.
                            if (dzien.Definicja.Typ != TypDnia.Normalny) //wszystkie nadgodziny w dzień wolny / święto
                            {
                                czasDnia = Time.Zero;
                                var dzienPracy = ph.Pracownik.DniPracy[date];
                                if (dzienPracy != null)
                                {
                                    foreach (var dp in dzienPracy.Strefy)
                                    {
                                        if (dp.Definicja.Kod == "NP")
                                        {
                                            czasDnia = czasDnia + dp.Czas;
                                        }
                                    }

                                    // The default Saturday setting applies the 8-hour rule below
                                    // to Saturdays and to days coded DW-5. Any other setting sends
                                    // all NP time to 100%.
                                    if (config.NadgodzinySobotaRozliczenie == default(dorbenor.timetracking.place.Enum.NadgodzinySobotaRozliczenie))
                                    {
                                        if (date.DayOfWeek == DayOfWeek.Saturday || dzien.Definicja.Kod == "DW-5")
                                        {
                                            // NDO time is added only to test the 8-hour threshold;
                                            // it is not itself turned into overtime here.
                                            var zNdo = czasDnia + ndo;
                                            if (zNdo < new Time(8, 0))
                                            {
                                                nadgodzin.n100 += czasDnia;
                                                Log100(date, czasDnia);
                                            }
                                            else
                                            {
                                                var ponad8 = zNdo - new Time(8, 0);
                                                // For the one calendar with this Guid, NP time up to
                                                // the 8-hour total goes to 100% and the part above
                                                // 8h is not counted. For example, NP 6h with NDO 4h
                                                // gives a total of 10h, 2h over, and n100 grows by
                                                // 4h.
                                                if (Pracownik[date].Etat.Kalendarz.Guid ==
                                                    new Guid("a9691129-b672-47c8-b895-9a8fbcfc6692"))
                                                {
                                                    //jeśli jakikolwiek
                                                    if (ponad8 > Time.Zero)
                                                    {
                                                        nadgodzin.n100 += (czasDnia - ponad8);
                                                        Log100(date, czasDnia - ponad8);
                                                    }
                                                    else
                                                    {
                                                        nadgodzin.n100 += czasDnia;
                                                        Log100(date, czasDnia);
                                                    }
                                                }
                                                else if (ponad8 > Time.Zero)
                                                {
                                                    // Otherwise the hours above 8h become 50%, with
                                                    // night hours moved to 100%, and the rest of the NP
                                                    // time goes to 100%. For example, NP 6h with NDO 4h
                                                    // give 2h over: 2h at 50%, of which 1h is at night,
                                                    // so the result is n50 1h and n100 1h + 4h = 5h.
                                                    nadgodzin.n50 += ponad8;
                                                    var noc = NocneNadgodziny(date, nadgodzin.n50, ph.Pracownik);
                                                    nadgodzin.n50 -= noc;
                                                    Log50(date, noc, "-");
                                                    nadgodzin.n100 += noc;
                                                    if (czasDnia - ponad8 > Time.Zero)
                                                    {
                                                        nadgodzin.n100 += (czasDnia - ponad8);
                                                        Log100(date, noc + (czasDnia - ponad8));
                                                    }
                                                    else if (noc > Time.Zero)
                                                    {
                                                        Log100(date, noc);
                                                    }
                                                } //rozliczony już wszystko (c50), zostaje tylko 100
                                                else
                                                {
                                                    // Reached when NP and NDO total exactly 8h, so
                                                    // nothing exceeds the threshold.
                                                    nadgodzin.n100 += czasDnia;
                                                    Log100(date, czasDnia);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            nadgodzin.n100 += czasDnia;
                                            Log100(date, czasDnia);
                                        }
                                    }
                                    else
                                    {
                                        nadgodzin.n100 += czasDnia;
                                        Log100(date, czasDnia);
                                    }
                                }
                            }
                            else //dni robocze
                            {

                                // Computed here only if the free-day priority branch above has not
                                // already computed it.
                                if (normaDobowa == Time.Empty)
                                {
                                    normaDobowa = WyliczNormęDobową(ph, kalendarz, date, dzien);
                                }

                                // When NDO time is positive, overtime arises only if NDO alone
                                // reaches the norm; a positive NDO below the norm produces no
                                // daily overtime for the day.
                                if (ndo > Time.Zero)
                                {
                                    if (ndo >= normaDobowa)
                                    {
                                        if (dzien.Definicja.Typ == TypDnia.Wolny)
                                        {
                                            nadgodzin.n50 = czasDnia;
                                            Log50(date, czasDnia);
                                            if (nadgodzin.n50 > Time.Zero & nocne100)
                                            {
                                                Time noc = NocneNadgodziny(date, nadgodzin.n50, ph.Pracownik);
                                                nadgodzin.n50 -= noc;
                                                Log50(date, noc, "-");
                                                nadgodzin.n100 += noc;
                                                Log100(date, noc);
                                            }
                                        }
                                        else if (dzien.Definicja.Typ == TypDnia.Swieto2)
                                        {
                                            nadgodzin.n100 = czasDnia;
                                            Log100(date, czasDnia);
                                            if (nadgodzin.n50 > Time.Zero & nocne100)
                                            {
                                                Time noc = NocneNadgodziny(date, nadgodzin.n50, ph.Pracownik);
                                                nadgodzin.n50 -= noc;
                                                Log50(date, noc, "-");
                                                nadgodzin.n100 += noc;
                                                Log100(date, noc);
                                            }
                                        }
                                        else if (dzien.Definicja.Typ == TypDnia.Normalny)
                                        {
                                            // NDO is added to the day's time and the excess over
                                            // the norm becomes overtime. For example, 4h of work
                                            // plus 8h NDO with an 8h norm leaves 4h.
                                            czasDnia += ndo; //nadgodziny dobowe w dni robocze
                                            if (czasDnia > normaDobowa)
                                            {
                                                czasDnia -= normaDobowa; //odjęcie normy dobowej od czasu pracy
                                                // Without b2003, 50% is capped at the calendar limit
                                                // and the rest is 100%. For example, limit 2h and 3h
                                                // over the norm give n50 2h and n100 1h.
                                                if (czasDnia <= limit || b2003)
                                                {
                                                    nadgodzin.n50 = czasDnia;
                                                    Log50(date, czasDnia);
                                                }
                                                else
                                                {
                                                    nadgodzin.n50 = limit;
                                                    Log50(date, limit);
                                                    nadgodzin.n100 = czasDnia - limit;
                                                    Log100(date, czasDnia - limit);
                                                }
                                            }

                                            if (nadgodzin.n50 > Time.Zero & nocne100)
                                            {
                                                Time noc = NocneNadgodziny(date, nadgodzin.n50, ph.Pracownik);
                                                nadgodzin.n50 -= noc;
                                                Log50(date, noc, "-");
                                                nadgodzin.n100 += noc;
                                                Log100(date, noc);
                                            }
                                        }
                                    }
                                }
                                else if (czasDnia > normaDobowa && normaDobowa > Time.Zero)
                                {
                                    czasDnia -= normaDobowa; //odjęcie normy dobowej od czasu pracy
                                    if (czasDnia <= limit || b2003)
                                    {
                                        nadgodzin.n50 = czasDnia;
                                        Log50(date, czasDnia);
                                    }
                                    else
                                    {
                                        nadgodzin.n50 = limit;
                                        Log50(date, limit);
                                        nadgodzin.n100 = czasDnia - limit;
                                        Log100(date, czasDnia - limit);
                                    }

                                    // With Nocne100 set, the night part of the 50% hours, capped
                                    // by NocneNadgodziny, is moved to 100%.
                                    if (nadgodzin.n50 > Time.Zero && nocne100)
                                    {
                                        Time noc = NocneNadgodziny(date, nadgodzin.n50, ph.Pracownik);
                                        nadgodzin.n50 -= noc;
                                        Log50(date, noc, "-");
                                        nadgodzin.n100 += noc;
                                        Log100(date, noc);
                                    }
                                }

                            }
                            
                            // PNS time is taken off the day's overtime, first from SW, then from
                            // 100%, then from 50%, with PopTime carrying the unused rest forward.
                            // For example, nSW 1h, n100 2h and PNS 2h end as nSW 0 and n100 1h.
                            Time sw = dzien[_sPns];

                            //pomniejszenie nadgodzin o święta z poniedziałku

                            if (sw != Time.Empty)
                            {
                                PopTime(ref nadgodzin.nSW, ref sw);
                                PopTime(ref nadgodzin.n100, ref sw);
                                PopTime(ref nadgodzin.n50, ref sw);
                            }

                            // Records the day's final 100% amount as daily 100% before the day is
                            // added to the sub-period total.
                            nadgodzin.n100Doba = nadgodzin.N100;
                            result += nadgodzin;
                        }
                    }
                }

                Log.WriteLine("Dobowe: {0}", result);
                return result;
            }
        }

        /// <summary>
        /// Moves night hours from 50% to 100% when nocne100 is set; the hours moved never exceed the
        /// current n50.
        /// </summary>
        private static ZestawienieNadgodzin Dodaj100(PracHistoria ph, Date date,
            ZestawienieNadgodzin nadgodzin, bool nocne100)
        {
            if (nadgodzin.n50 > Time.Zero & nocne100)
            {
                Time noc = NocneNadgodziny(date, nadgodzin.n50, ph.Pracownik);
                nadgodzin.n50 -= noc;
                Log50(date, noc, "-");
                nadgodzin.n100 += noc;
                Log100(date, noc);
            }

            return nadgodzin;
        }

        /// <summary>
        /// Period norm for periodic overtime. Planowa takes the plan norm and Soneta the weekly
        /// algorithm; both subtract the norm for absence periods and floor the result at zero. For
        /// example, 168h minus 16h of absence gives 152h. Any other algorithm returns Time.Empty,
        /// which makes LiczNadgodziny skip periodic settlement.
        /// </summary>
        private Time Norma(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            Log.WriteLine("Wyliczanie normy dla nadgodzin okresowych...");
            using (Log.IncrementIndent())
            {
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.AlgorytmTygodniowa);
                Time result;
                switch (kalendarz.Nadgodziny.AlgorytmTygodniowa)
                {
                    case AlgorytmNorma.Planowa:
                        Time norma = Plan.Norma(okres).Czas;
                        Log.WriteLine("Norma: {0}", norma);
                        Time normaNie = WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                        Log.WriteLine("Norma w okresie nieobecności: {0}", normaNie);
                        result = norma > normaNie ? norma - normaNie : Time.Zero;
                        break;
                    case AlgorytmNorma.Soneta:
                        Time normp = NormaTygodniowa(ph, okres);
                        Log.WriteLine("Norma: {0}", normp);
                        Time normNiep = WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                        Log.WriteLine("Norma w okresie nieobecności: {0}", normNiep);
                        result = normp > normNiep ? normp - normNiep : Time.Zero;
                        break;
                    default:
                        result = Time.Empty;
                        break;
                }

                Log.WriteLine("Norma średniotygodniowa: {0}", result);
                return result;
            }
        }

        /// <summary>
        /// Ranges ending in the fixed later year or after use NormaTygodniowa2004. The older method
        /// walks 7-day blocks and adds a norm for each block.
        /// </summary>
        private Time NormaTygodniowa(PracHistoria ph, FromTo okres)
        {
            if (okres.To.Year >= 2004)
            {
                return NormaTygodniowa2004(ph, okres);
            }

            Time normaDobowa = ph.Etat.NormaDobowaTygodniowa;
            Time normaTygodniowa = ph.Etat.NormaTygodniowa;
            Log.WriteLine("Norma dobowa: {0}", normaDobowa);
            Log.WriteLine("Norma tygodniowa: {0}", normaTygodniowa);

            var przesunięcie = Module.Config.Nadgodziny.PrzesunięcieTygodnia;
            Log.WriteLine("Przesunięcie tygodnia: {0}", przesunięcie);

            // With week shift enabled, blocks align to the first day of the week of the period
            // start. The first block may then begin before the period, and the intersection trims
            // it.
            Date data = przesunięcie ? okres.From.FirstWeekDay : okres.From;
            Time result = Time.Zero;
            for (; data <= okres.To; data += 7)
            {
                Time norma;
                var tydzien = new FromTo(data, data + 6);
                FromTo czesc = tydzien.Intersection(okres);
                // A partial block gets the daily norm for each normal working day in the plan. For
                // example, 3 working days at 8h give 24h.
                if (czesc.Days != 7)
                {
                    double dniRoboczych = 0;
                    foreach (var x in czesc)
                    {
                        if (Plan[x].Definicja.Typ == TypDnia.Normalny)
                        {
                            dniRoboczych++;
                        }
                    }

                    norma = normaDobowa * dniRoboczych;
                    Log.WriteLine("{0}, brzegowy, dni pracy: {1}, norma: {2}", czesc, dniRoboczych, norma);
                }
                else
                {
                    double dniWolnych = 0;
                    foreach (var x in czesc)
                    {
                        if (Plan[x].Definicja.Typ == TypDnia.Swieto2)
                        {
                            dniWolnych++;
                        }
                    }

                    // A full week keeps the weekly norm when it has at most one Swieto2 day. Each
                    // extra holiday removes one daily norm, floored at zero. For example, a 40h
                    // week with 8h days and 3 holidays gives 40h - 16h = 24h.
                    if (dniWolnych <= 1)
                    {
                        norma = normaTygodniowa;
                        Log.WriteLine("{0}, pełny, norma: {1}", czesc, norma);
                    }
                    else
                    {
                        norma = normaDobowa * (dniWolnych - 1);
                        if (norma >= normaTygodniowa)
                        {
                            norma = Time.Zero;
                        }
                        else
                        {
                            norma = normaTygodniowa - norma;
                        }

                        Log.WriteLine("{0}, niepełny, święta: {1}, norma: {2}", czesc, dniWolnych, norma);
                    }
                }

                result += norma;
            }

            Log.WriteLine("Norma średniotygodniowa: {0}", result);
            return result;
        }

        private Time NormaTygodniowa2004(PracHistoria ph, FromTo okres)
        {
            // Holidays are read from the module's standard calendar, not from the employee's own
            // calendar.
            KalkulatorKalendarza kalkKalend = new KalkulatorKalendarza(KalendModule.GetInstance(Pracownik).Kalendarze.Standard);
            kalkKalend.LoadOkres(okres);
            Time normaDobowa = ph.Etat.NormaDobowaTygodniowa;
            Time normaTygodniowa = ph.Etat.NormaTygodniowa;
            Log.WriteLine("Norma dobowa: {0}", normaDobowa);
            Log.WriteLine("Norma tygodniowa: {0}", normaTygodniowa);
            Time result = Time.Zero;
            Log.WriteLine("Wyliczenie normy bez świąt");
            using (Log.IncrementIndent())
            {
                int pełneTygodnie = 0;
                int dniBrzegowe = 0;
                // Blocks start at the period's first day without week alignment. A full 7-day
                // block adds the weekly norm; in a partial block each Monday-to-Friday day adds
                // the daily norm. For example, a 31-day month with 40h weeks and 8h days, whose
                // three extra days are weekdays, gives 4 × 40h + 3 × 8h = 184h.
                for (Date data = okres.From; data <= okres.To; data += 7)
                {
                    FromTo tydzien = new FromTo(data, data + 6);
                    FromTo czesc = tydzien.Intersection(okres);
                    if (czesc.Days == 7)
                    {
                        ++pełneTygodnie;
                        result += normaTygodniowa;
                        Log.WriteLine("{0}, pełny", czesc);
                    }
                    else
                    {
                        foreach (var date in czesc)
                        {
                            switch (date.DayOfWeek)
                            {
                                case DayOfWeek.Saturday:
                                case DayOfWeek.Sunday:
                                    break;
                                default:
                                    // This counter accumulates across all partial blocks, so each
                                    // log line shows the running total.
                                    ++dniBrzegowe;
                                    result += normaDobowa;
                                    break;
                            }
                        }

                        Log.WriteLine("{0}, brzegowy dni: {1}", czesc, dniBrzegowe);
                    }
                }

                Log.WriteLine("Norma: {0} * {1} + {2} * {3} = {4}", pełneTygodnie, normaTygodniowa, dniBrzegowe, normaDobowa, result);
            }

            // In the later method, each Swieto2 day in the standard calendar that does not fall on
            // a Sunday removes one daily norm from the period. Saturday holidays count only in one
            // specific year and from a fixed cut-off date onward.
            if (okres.To.Year >= 2011)
            {
                Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt (wersja 2011)");
                using (Log.IncrementIndent())
                {
                    double liczbaŚwiąt = 0.0;
                    foreach (Date date in (okres))
                    {
                        if (date.DayOfWeek != DayOfWeek.Sunday)
                        {
                            if (date.DayOfWeek != DayOfWeek.Saturday || (date.Year == 2010 || !(date < new Date(2012, 11, 1))))
                            {
                                if (kalkKalend[date].Definicja.Typ == TypDnia.Swieto2)
                                    ++liczbaŚwiąt;
                            }
                        }
                    }

                    var odchylka = normaDobowa * liczbaŚwiąt;
                    result -= odchylka;
                    Log.WriteLine("Norma: {0} - {1} * {2} = {3}", odchylka + result, liczbaŚwiąt, normaDobowa, result);
                    return result;
                }
            }
            else
            {
                Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt");
                using (Log.IncrementIndent())
                {
                    double liczbaŚwiąt = 0.0;
                    Time odliczenie = Time.Zero;
                    // In the earlier method, each calendar week (aligned to its first day and
                    // clipped to the period) deducts one daily norm per non-Sunday holiday, up to
                    // the week's limit. For example, a week with 2 holidays before the cut-off
                    // deducts only 1.
                    for (Date poczatek = okres.From.FirstWeekDay; poczatek <= okres.To; poczatek += 7)
                    {
                        var tydzien = new FromTo(poczatek, poczatek + 6);
                        FromTo czesc = tydzien.Intersection(okres);
                        int count = 0;
                        foreach (Date date in czesc)
                        {
                            if (date.DayOfWeek != DayOfWeek.Sunday && kalkKalend[date].Definicja.Typ == TypDnia.Swieto2)
                            {
                                ++count;
                            }
                        }

                        int limitŚwiąt = czesc.From < zniesienieLimtuŚwiąt ? 1 : 999;
                        double doLimitu = System.Math.Min(limitŚwiąt, count);
                        Log.WriteLine("{0}, święta: {1}, do limitu: {2} (limit: {3})", czesc, count, doLimitu, limitŚwiąt == 999 ? "brak" : limitŚwiąt.ToString());
                        if (doLimitu > 0)
                        {
                            odliczenie += normaDobowa * doLimitu;
                            liczbaŚwiąt += doLimitu;
                        }
                    }

                    result -= odliczenie;
                    Log.WriteLine("Norma: {0} - {1} * {2} = {3}", odliczenie + result, liczbaŚwiąt, normaDobowa, result);
                    return result;
                }
            }
        }

        /// <summary>
        /// Funkcja wyliczajaca okres rozliczenia okresowych nadgodzin
        /// </summary>
        /// <returns>Okres od pierwszego dnia miesiąca do ostatniego dnia miesiąca rozliczenia nadgodzin</returns>
        public static FromTo OkresRozliczaniaOkresowych(Pracownik pracownik, FromTo okres)
        {
            // Both the employment period and the calendar settings come from the history row valid
            // at the end of the given range.
            var kalendarz = pracownik[okres.To].Etat.Kalendarz;
            return OkresRozliczeniowyOkresowych(pracownik[okres.To].Etat.OkresZatrudnienia, okres, kalendarz.Nadgodziny.OdDnia,
                kalendarz.Nadgodziny.Rocznie, kalendarz.Nadgodziny.Okres);
        }

        internal static FromTo OkresRozliczeniowyOkresowych(FromTo okresZatrudnienia, FromTo dobowe, Date początek, bool cięcieRoczne, int miesiące)
        {
            // An empty start date falls back to a fixed early base month. With yearly reset, a
            // start in an earlier year is moved to January of the year of dobowe.To, so blocks of
            // months restart every year.
            YearMonth pierwszyMiesiac = początek == Date.Empty ? new YearMonth(1900, 1) : new YearMonth(początek);
            if (cięcieRoczne && pierwszyMiesiac.Year < dobowe.To.Year)
            {
                pierwszyMiesiac = new YearMonth(dobowe.To.Year, 1);
            }

            // For example, a start of 2023-03, 3 months and dobowe.To in 2023-08 give 5 months'
            // difference, so liczbaOkresow = 5/3+1 = 2. The end is 2023-03+6-1 = 2023-08 and the
            // start is 2023-06.
            int liczbaOkresow = (new YearMonth(dobowe.To) - pierwszyMiesiac) / miesiące + 1;
            YearMonth end = pierwszyMiesiac + liczbaOkresow * miesiące - 1;
            YearMonth start = end - miesiące + 1;
            // The block of months that contains dobowe.To is clipped to the employment period and,
            // with yearly reset, also to the calendar year of dobowe.To.
            FromTo result = new FromTo(start.FirstDay, end.LastDay) * okresZatrudnienia;
            if (cięcieRoczne)
            {
                result *= FromTo.Year(dobowe.To);
            }

            return result;
        }

        /// <summary>
        /// Starts with one period covering the whole range and adds a split at the start of a
        /// history row only when its calendar differs from the previous row's calendar and the
        /// calendar's non-public ToSamo method reports that the overtime settings are not the same.
        /// Changes other than the calendar never split the range.
        /// </summary>
        private Periods OkresyNaliczania(FromTo okres)
        {
            Periods result = Periods.New(okres);
            PracHistoria? poprzednia = null;
            foreach (var ph in Pracownik.Historia.GetIntersectedRows(okres))
            {
                if (poprzednia != null)
                {
                    //tylko zmiana kalendarza powoduje dodanie nowego okresu przeliczania nadgodzin
                    var poprzedniKalendarz = poprzednia.Etat.Kalendarz;
                    var kalendarz = ph.Etat.Kalendarz;
                    if (poprzedniKalendarz != kalendarz)
                    {
                        if (!(bool) InvokeMethod(poprzedniKalendarz.Nadgodziny, "ToSamo", kalendarz.Nadgodziny))
                        {
                            result = result.Add(ph.Aktualnosc.From);
                        }
                    }
                }

                poprzednia = ph;
            }

            return result;
        }

        /// <summary>
        /// Looks the method up on the static type T rather than the runtime type, and only among
        /// non-public instance methods. It returns the invoked result, or null when no such method
        /// exists.
        /// </summary>
        public static object? InvokeMethod<T>(T obj, string methodName, params object[] args)
        {
            var mi = typeof(T)
                .GetMethod(methodName, System.Reflection.BindingFlags.Instance |
                                       System.Reflection.BindingFlags.NonPublic);
            if (mi != null)
            {
                return mi.Invoke(obj, args);
            }

            return null;
        }

        /// <summary>
        /// Corrected work time for the period, with the part worked without a surcharge returned
        /// separately. A negative base raises an exception. Daily overtime of each category whose
        /// term, preceded by an underscore, does not occur in the balancing setting's name is
        /// subtracted, so those hours are not counted again in the periodic excess.
        /// </summary>
        private Time Podstawa(PracHistoria ph, Kalendarz kalendarz, FromTo okres, ZestawienieNadgodzin dobowe,
            out Time bezdopłaty)
        {
            Log.WriteLine("Wyliczanie podstawy (korygowanego czasu pracy)...");
            using (Log.IncrementIndent())
            {
                Time result = WyliczPodstawęZaOkres(ph, kalendarz, okres, out bezdopłaty);
                if (result < Time.Zero)
                {
                    throw new BilansowanieCzasuOkresException(okres, Praca.Pracownik);
                }

                Time nadgodziny = Time.Zero;
                var bilansowanie = kalendarz.Nadgodziny.Bilansowanie.ToString();
                if (-1 == bilansowanie.IndexOf("_50", StringComparison.Ordinal))
                {
                    nadgodziny += dobowe.n50;
                }

                if (-1 == bilansowanie.IndexOf("_100", StringComparison.Ordinal))
                {
                    nadgodziny += dobowe.n100;
                }

                if (-1 == bilansowanie.IndexOf("_SW", StringComparison.Ordinal))
                {
                    nadgodziny += dobowe.nSW;
                }

                Log.WriteLine("Nadgodziny niepomniejszane: {0}", nadgodziny);
                result -= nadgodziny;
                Log.WriteLine("Korygowany czas pracy: {0}", result);
                Log.WriteLine("W tym czas pracy bez dopłaty do nadgodzin: {0}", bezdopłaty);

                return result;
            }
        }

        /// <summary>
        /// Takes as much of doOdjecia as nadgodz can absorb. Afterwards one of them is zero and
        /// doOdjecia holds the part not yet consumed, so chained calls spread one amount over several
        /// categories. With nadgodz 2h and doOdjecia 5h, nadgodz becomes 0 and doOdjecia 3h.
        /// </summary>
        private void PopTime(ref Time nadgodz, ref Time doOdjecia)
        {
            if (nadgodz < doOdjecia)
            {
                doOdjecia = doOdjecia - nadgodz;
                nadgodz = Time.Zero;
            }
            else
            {
                nadgodz = nadgodz - doOdjecia;
                doOdjecia = Time.Zero;
            }
        }

        /// <summary>
        /// Distributes the excess left after balancing. TylkoDobowe50 adds it all to 50% and
        /// WszystkieN100 adds it all to 100%. DobowePowyżej1Roku adds it all to 50% when b2003 is
        /// true; otherwise it fills 50% up to the calendar limit and puts the rest in 100%. For
        /// example, limit 2h and excess 5h give +2h at 50% and +3h at 100%. Other settings and a
        /// non-positive excess change nothing.
        /// </summary>
        private ZestawienieNadgodzin Rozliczanie(Kalendarz kalendarz, ZestawienieNadgodzin dobowe, Time doRozliczenia,
            bool b2003)
        {
            Log.WriteLine("Rozliczanie nadgodzin...");
            using (Log.IncrementIndent())
            {
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.Rozliczanie);
                Log.WriteLine("Do rozliczenia: {0}", doRozliczenia);
                if (doRozliczenia > Time.Zero)
                {
                    switch (kalendarz.Nadgodziny.Rozliczanie)
                    {
                        case RozliczanieNadgodzin.TylkoDobowe50:
                            dobowe.n50 += doRozliczenia;
                            break;
                        case RozliczanieNadgodzin.DobowePowyżej1Roku:
                            if (b2003)
                            {
                                dobowe.n50 += doRozliczenia;
                                break;
                            }

                            var nad50 = kalendarz.Nadgodziny.Nadgodz50;
                            Log.WriteLine("Limit nadgodzin 50%: {0}", nad50);

                            if (doRozliczenia <= nad50)
                            {
                                dobowe.n50 += doRozliczenia;
                            }
                            else
                            {
                                dobowe.n50 += nad50;
                                dobowe.n100 += doRozliczenia - nad50;
                            }

                            break;
                        case RozliczanieNadgodzin.WszystkieN100:
                            dobowe.n100 += doRozliczenia;
                            break;
                    }
                }

                Log.WriteLine("Po rozliczeniu: {0}", dobowe);
                return dobowe;
            }
        }

        /// <summary>
        /// The service's value wins unless it returns Time.Empty. NadgodzinyDobowe never calls this
        /// with the Brak algorithm, because it returns earlier in that case; any unhandled
        /// algorithm raises NormaDobowaException.
        /// </summary>
        private Time WyliczNormęDobową(PracHistoria ph, Kalendarz kalendarz, Date data, Dzien dzien)
        {
            if (_service != null)
            {
                Time normaDobowa = _service.WyliczNormęDobową(ph, kalendarz, Plan, data);
                if (normaDobowa != Time.Empty)
                {
                    return normaDobowa;
                }
            }

            switch (kalendarz.Nadgodziny.AlgorytmDobowa)
            {
                case AlgorytmNorma.Planowa:
                    // Planowa: the planned time of the day, replaced by the contract daily norm
                    // when the plan has zero on a normal working day. Each absence of the day is
                    // then subtracted. For example, a plan of 8h with a 3h absence gives 5h.
                    Time normaPlanowa = Plan[data].Czas;
                    if (normaPlanowa == Time.Zero)
                    {
                        if (Plan[data]?.Definicja?.Typ == TypDnia.Normalny)
                        {
                            normaPlanowa = ph.Etat.NormaDobowa;
                        }
                    }

                    // uwzględniamy nieobecności
                    if (dzien?.Nieobecności == null) return normaPlanowa;
                    foreach (Nieobecnosc n in dzien.Nieobecności.ToArray())
                    {
                        if (n != null)
                        {
                            normaPlanowa -= n.Czas;
                        }
                    }

                    return normaPlanowa;

                case AlgorytmNorma.Soneta:
                    return ph.Etat.NormaDobowa;

                case AlgorytmNorma.Czytaj:
                    // Czytaj: the planned time, but never less than the contract daily norm.
                    Time normaCzytana = Plan[data].Czas;
                    if (normaCzytana < ph.Etat.NormaDobowa)
                    {
                        normaCzytana = ph.Etat.NormaDobowa;
                    }

                    return normaCzytana;

                default:
                    throw new NormaDobowaException();
            }
        }

        private Time WyliczNormęZaOkresNieobecności(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            if (_service != null)
            {
                Time normaNieobecności = _service.WyliczNormęZaOkresNieobecności(ph, kalendarz, Praca, okres);
                // An empty answer from the service falls back to the absence norm of the work
                // calculator, as it does when there is no service.
                return normaNieobecności != Time.Empty ? normaNieobecności : Praca.NormaNie(okres).Czas;
            }
            else
            {
                return Praca.NormaNie(okres).Czas;
            }
        }

        private Time WyliczPodstawęZaOkres(PracHistoria ph, Kalendarz kalendarz, FromTo okres, out Time bezdopłaty)
        {
            Time p = Time.Empty;
            bezdopłaty = Time.Zero;
            // Only the extended service can supply the base. When it does, ZWP time is summed but
            // not added, and bezdopłaty stays zero.
            if (_service is IKalkulatorNadgodzinService2 service2)
            {
                p = service2.WyliczPodstawęZaOkres(ph, kalendarz, Praca, okres);
            }

            Time zwp = Time.Zero;
            foreach (Dzien dr in Praca[okres])
            {
                if (dr.Count(x => x.Definicja.Kod == "ZWP") > 0)
                {
                    zwp += dr.Where(x => x.Definicja.Kod == "ZWP").Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
                }
            }

            if (p == Time.Empty)
            {
                p = Praca.Praca(okres).Czas;
                Odchylka odchylki = Praca.Odchylki(okres);

                Log.WriteLine("Rzeczywisty czas pracy:       {0}", p);
                Log.WriteLine("W tym:");
                Log.WriteLine(" * niewliczany do nadgodzin:  {0}", odchylki.NiewliczaneDoNadgodzin);
                Log.WriteLine(" * bez dopłaty do nadgodzin:  {0}", odchylki.BezDopłatyDoNadgodzin);
                Log.WriteLine("Przeniesienia z poprzedniego: {0}", odchylki.ZPrzeniesienia);
                Log.WriteLine("Przeniesienia na następny:    {0}", odchylki.DoPrzeniesienia);
                Log.WriteLine("Strefy ZWP, NDO:    {0}", zwp);

                // Fallback base: actual work plus carry-in, minus carry-out, minus time not
                // counted toward overtime, plus ZWP. For example, 170h + 4h - 2h - 1h + 3h = 174h.
                // Time without a surcharge stays in the base and is returned separately for the
                // caller to subtract from the excess.
                p += odchylki.ZPrzeniesienia - odchylki.DoPrzeniesienia - odchylki.NiewliczaneDoNadgodzin + zwp;
                bezdopłaty = odchylki.BezDopłatyDoNadgodzin;
            }

            Log.WriteLine("Całkowity czas pracy: {0}", p);
            return p;
        }

        /// <summary>
        /// Logowanie przypisania N100 
        /// </summary>
        public static void Log100(Date data, Time czas, string znak = "")
        {
            // Writes to the trace under a fixed category only for positive amounts. The sign
            // argument marks removals, such as night hours taken out of 50%.
            if (czas > Time.Zero)
                Trace.WriteLine($"Dzień - {data}, Czas 100: {znak}{czas}", "Naliczenie 100");
        }

        /// <summary>
        /// Logowanie start end
        /// </summary>
        public static void LogStartEnd(string loger)
        {
            Trace.WriteLine($"*******************", loger);
        }

        /// <summary>
        /// Logowanie przypisania N50 
        /// </summary>
        public static void Log50(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
                Trace.WriteLine($"Dzień - {data}, Czas 50: {znak}{czas}", "Naliczenie 50");
        }

        /// <summary>
        /// Logowanie przypisania NSW 
        /// </summary>
        public static void LogSW(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
                Trace.WriteLine($"Dzień - {data}, Czas SW: {znak}{czas}", "Naliczenie SW");
        }

        /// <summary>
        /// Plan, Pracownik and Session are all read through Praca, so they always describe the
        /// employee of the work calculator given at construction.
        /// </summary>
        public KalkulatorPlanu Plan => Praca.Plan;

        public KalkulatorPracy Praca { get; }

        public Pracownik Pracownik => Praca.Pracownik;

        public Session Session => Praca.Pracownik.Session;

        /// <summary>
        /// Read by CzytajNadgodziny and LiczNadgodziny on each call. It can be changed between
        /// calls to switch between daily, periodic or full settlement.
        /// </summary>
        public TrybRozliczaniaNadgodzin TrybRozliczania { get; set; }

        /// <summary>
        /// Raised by NadgodzinyDobowe when one day's time turns negative after carry-overs and
        /// exclusions.
        /// </summary>
        private class BilansowanieCzasuDzieńException : BusException
        {
            public BilansowanieCzasuDzieńException(Date data, Pracownik pracownik) : base(
                $"Pracownik {pracownik} w dniu {data} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)")
            {
            }
        }

        /// <summary>
        /// Raised by Podstawa when the whole period's corrected work time is negative.
        /// </summary>
        private class BilansowanieCzasuOkresException : BusException
        {
            public BilansowanieCzasuOkresException(FromTo okres, Pracownik pracownik) : base(
                $"Pracownik {pracownik} w okresie {okres} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)")
            {
            }
        }

        /// <summary>
        /// Raised by WyliczNormęDobową when the calendar's daily algorithm has no handled case.
        /// </summary>
        private class NormaDobowaException : BusException
        {
            public NormaDobowaException() : base("Niedopuszczalna wartość pola 'Norma dobowa'")
            {
            }
        }
    }
}
