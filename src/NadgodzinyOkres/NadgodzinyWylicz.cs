/*
 * Computes overtime and night-work hours for an employee over a date range, using the Soneta
 * calendar and work records. NadgodzinyWylicz checks whether the employee's calendar sets
 * DoboweMiesiecznie. If it does, the calculation is split in two: a daily-only pass over the
 * requested range and a periodic-only pass over the whole settlement period, and the two
 * ZestawienieNadgodzin results are added. NocneWylicz walks a range day by day, intersects zone
 * times with the calendar's night window, caps each day at the calendar limit and traces every day
 * with a non-zero result. ToolsNdo reads one day's zones for a separate night figure.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Soneta.Place;
using Soneta.Business;
using static Soneta.Tools.Bool;
using System.Diagnostics;

namespace dorbenor.timetracking.place.NadgodzinyOkres
{
    public class NadgodzinyWylicz
    {
        /// <summary>
        /// Derives the periodic overtime period from the calendar in force on dobowe.To. With
        /// DoboweMiesiecznie off, okresowe equals dobowe, which callers take as one full pass.
        /// Otherwise okresowe is the settlement period containing dobowe.To, but only if that
        /// period ends on the same day; in any other case it is FromTo.Empty, so periodic overtime
        /// is counted only in the range that closes the period. dobowe is left unchanged.
        /// </summary>
        private static void OkresRozliczeniowyNadgodzinOkresowych(ref FromTo dobowe, out FromTo okresowe, Pracownik prac)
        {
            var k = prac[dobowe.To].Etat.Kalendarz;
            if (!k.Nadgodziny.DoboweMiesiecznie)
            {
                okresowe = dobowe;
                return;
            }
            var ph = prac[dobowe.To];
            okresowe = OkresRozliczeniowyOkresowych(ph.Etat.OkresZatrudnienia, dobowe, k.Nadgodziny.OdDnia, k.Nadgodziny.Rocznie, k.Nadgodziny.Okres);
            if (okresowe.To != dobowe.To)
                okresowe = FromTo.Empty;
        }

        /// <summary>
        /// Finds the cycle of miesiące months that contains dobowe.To, counting from the month of
        /// początek. Example: miesiące = 3 and dobowe.To four months after start month p give
        /// numerCyklu = 4/3+1 = 2, so the cycle covers months p+3 to p+5. The result is clipped to
        /// the employment period and, with cięcieRoczne, to the year of dobowe.To.
        /// </summary>
        private static FromTo OkresRozliczeniowyOkresowych(FromTo okresZatrudnienia, FromTo dobowe, Date początek, bool cięcieRoczne, int miesiące)
        {
            // A zero length would divide by zero below, and negative lengths are rejected too.
            if (miesiące <= 0)
                throw new ArgumentOutOfRangeException("miesiące");
            // Jeśli nie określiliśmy początku cyklu to przyjmujemy, że początek okresu nadgodzin miesięcznych jest w 1 dniu miesiąca zawierającego dzień końcowy.
            YearMonth p = (początek == Date.Empty ? new YearMonth(1900, 1) : new YearMonth(początek));
            // With yearly cutting, cycles restart in January. A start in an earlier year moves to
            // January of the end date's year.
            if (cięcieRoczne)
            {
                if (p.Year < dobowe.To.Year)
                    p = new YearMonth(dobowe.To.Year, 1);
            }
            // Integer division gives the zero-based cycle index. Adding 1 makes it one-based, so
            // the next line lands on that cycle's last month.
            int numerCyklu = (new YearMonth(dobowe.To) - p) / miesiące + 1;
            YearMonth ostatniMiesiac = p + numerCyklu * miesiące - 1;
            YearMonth pierwszyMiesiac = ostatniMiesiac - miesiące + 1;
            FromTo okresRozliczeniowy = new FromTo(pierwszyMiesiac.FirstDay, ostatniMiesiac.LastDay) * okresZatrudnienia;
            if (cięcieRoczne)
                okresRozliczeniowy *= FromTo.Year(dobowe.To);
            return okresRozliczeniowy;
        }

        /// <summary>
        /// Pełny mode counts daily and periodic overtime in one pass. It is used when the range and
        /// the settlement period coincide.
        /// </summary>
        private static ZestawienieNadgodzin Nadgodziny(FromTo okres, Pracownik prac) => NadgodzinyWylicz.Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.Pełny, prac);

        /// <summary>
        /// Each call builds a fresh KalkulatorPracownika, so no state carries over between calls.
        /// </summary>
        private static ZestawienieNadgodzin Nadgodziny(FromTo okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin trybRozliczania, Pracownik prac) => new KalkulatorNadgodzin(new KalkulatorPracownika(prac).KalkPracy)
        {
            TrybRozliczania = trybRozliczania
        }.Nadgodziny(okres, Time.Zero);


        /// <summary>
        /// When the component's period equals the settlement period, one Pełny pass is made.
        /// Otherwise daily overtime is computed over the component's period in TylkoDobowe mode,
        /// periodic overtime over the settlement period in TylkoOkresowe mode, and the two are
        /// added. If the settlement period came back empty, only the daily part is returned.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(WypElement element, WypSkladnik składnik)
        {
            FromTo okres = składnik.Okres;
            FromTo okresowe;
            OkresRozliczeniowyNadgodzinOkresowych(ref okres, out okresowe, element.Pracownik);
            // An empty range gives the all-zero summary without calling the calculator.
            if (okres == FromTo.Empty)
                return ZestawienieNadgodzin.Zero;
            if (okres == okresowe)
                return Nadgodziny(okres, element.Pracownik);
            ZestawienieNadgodzin zestawienieNadgodzin = Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe, element.Pracownik);
            if (okresowe != FromTo.Empty)
                zestawienieNadgodzin += Nadgodziny(okresowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe, element.Pracownik);
            return zestawienieNadgodzin;
        }

        /// <summary>
        /// Follows the same steps as the overload above, but for an explicit okres.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(WypElement element, WypSkladnik składnik, FromTo okres)
        {
            FromTo okresowe;
            OkresRozliczeniowyNadgodzinOkresowych(ref okres, out okresowe, element.Pracownik);
            if (okres == FromTo.Empty)
                return ZestawienieNadgodzin.Zero;
            if (okres == okresowe)
                return Nadgodziny(okres, element.Pracownik);
            ZestawienieNadgodzin zestawienieNadgodzin = Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe, element.Pracownik);
            if (okresowe != FromTo.Empty)
                zestawienieNadgodzin += Nadgodziny(okresowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe, element.Pracownik);
            return zestawienieNadgodzin;
        }

        /// <summary>
        /// Follows the same steps for an employee and a range, with no payroll element involved.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(FromTo okres, Pracownik pracownik)
        {
            FromTo okresowe;
            OkresRozliczeniowyNadgodzinOkresowych(ref okres, out okresowe, pracownik);
            if (okres == FromTo.Empty)
                return ZestawienieNadgodzin.Zero;
            if (okres == okresowe)
                return Nadgodziny(okres, pracownik);
            ZestawienieNadgodzin zestawienieNadgodzin = Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe, pracownik);
            if (okresowe != FromTo.Empty)
                zestawienieNadgodzin += Nadgodziny(okresowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe, pracownik);
            return zestawienieNadgodzin;
        }
    }

    public class NocneWylicz
    {
        /// <summary>
        /// Builds the night window as a span starting at Nocne.Od and lasting Do − Od, plus a copy
        /// shifted by a day. The copy lets zone times on either side of midnight intersect it.
        /// Equal Od and Do mean there is no night window.
        /// </summary>
        private static FromTimes NocOkres(PracHistoria ph) 
        {
            Time time1 = ph.Etat.Kalendarz.Nocne.Od;
            Time time2 = ph.Etat.Kalendarz.Nocne.Do;
            if (time1 == time2)
                return FromTimes.Empty;
            FromTime fromTime = new FromTime(time1, time2 - time1);
            FromTimes fromTimes = FromTimes.New(fromTime);
            // A window starting at or after midnight also gets a copy one day earlier, and one
            // ending before midnight gets a copy one day later. A window that straddles midnight
            // gets its after-midnight part placed at the start of the day and its before-midnight
            // part repeated a day later.
            if (fromTime.From >= Time.Midnight)
                return fromTimes.Add(new FromTime(fromTime.From - Time.Midnight, fromTime.Time));
            if (fromTime.To < Time.Midnight)
                return fromTimes.Add(new FromTime(fromTime.From + Time.Midnight, fromTime.Time));
            return fromTimes.Add(new FromTime(Time.Zero, fromTime.To - Time.Midnight)).Add(new FromTime(Time.Midnight + fromTime.From, Time.Midnight - fromTime.From));
        }

        private static FromTimes NocOkresNadgodziny(PracHistoria ph)
        {
            Time time1 = ph.Etat.Kalendarz.Nocne.Od;
            Time time2 = ph.Etat.Kalendarz.Nocne.Do;
            if (time1 == time2)
                return FromTimes.Empty;
            FromTime fromTime = new FromTime(time1, time2 - time1);
            FromTimes fromTimes = FromTimes.New(fromTime);
            if (fromTime.From >= Time.Midnight)
                return fromTimes.Add(new FromTime(fromTime.From - Time.Midnight, fromTime.Time));
            if (fromTime.To < Time.Midnight)
                return fromTimes.Add(new FromTime(fromTime.From + Time.Midnight, fromTime.Time));
            return fromTimes.Add(new FromTime(Time.Zero, fromTime.To - Time.Midnight)).Add(new FromTime(Time.Midnight + fromTime.From, Time.Midnight - fromTime.From));
        }

        /// <summary>
        /// Loads the night zone definition, the daily night limit and the log setting. With no
        /// night window the limit becomes zero, so each day's night time is capped to zero.
        /// </summary>
        private static void InitNocne(PracHistoria ph, out DefinicjaStrefy nocne, out Time nocLimit, out FromTimes nocOkres, out bool fullLog, KalkulatorPracy kal)
        {
            var module = KalendModule.GetInstance((ISessionable)ph.Pracownik);
            nocne = module.DefinicjeStref[DefinicjaStrefy.Nocne];
            nocLimit = ph.Etat.Kalendarz.Nocne.Limit;
            fullLog = module.Config.Nocne.Log;
            nocOkres = NocOkres(ph);
            if (nocOkres == FromTimes.Empty)
                nocLimit = Time.Zero;
        }

        private static void InitNocneNadgodziny(PracHistoria ph, out Time nocLimit, out FromTimes nocOkres)
        {
            nocLimit = ph.Etat.Kalendarz.Nocne.Limit;
            nocOkres = NocOkresNadgodziny(ph);
            if (nocOkres == FromTimes.Empty)
                nocLimit = Time.Zero;
        }

        /// <summary>
        /// A null condition array accepts every day; otherwise the conditions are evaluated against
        /// the day.
        /// </summary>
        private static bool Filter(Dzien d, Item[] condition) => condition == null || Evaluate((object)d, condition);

        /// <summary>
        /// Sums night hours over okres. Each day first takes the night zone value already stored on
        /// the calendar day. Only when that value is empty and Nocne.Rozliczaj is set is night time
        /// rebuilt from zones, with time from the ONG zone deducted.
        /// </summary>
        public static Time Nocne(FromTo okres, Pracownik prac)
        {
            KalkulatorPracy pracy = new KalkulatorPracy(prac);
            Item[] conditions = new Item[0];
            KadryModule instance = KadryModule.GetInstance((ISessionable)prac.Session);
            // Zone definitions are looked up by code. FirstOrDefault leaves a variable null when
            // no definition has that code, and equality checks against a null definition never
            // match.
            DefinicjaStrefy strefyD = Enumerable.FirstOrDefault(instance.Kalend.DefinicjeStref.WgKodu["D"]);
            DefinicjaStrefy strefyOwp = Enumerable.FirstOrDefault(instance.Kalend.DefinicjeStref.WgKodu["OWP"]);
            DefinicjaStrefy strefyOng = Enumerable.FirstOrDefault(instance.Kalend.DefinicjeStref.WgKodu["ONG"]);
            DefinicjaStrefy strefyPndw = Enumerable.FirstOrDefault(instance.Kalend.DefinicjeStref.WgKodu["PNDW"]);
            DefinicjaStrefy strefyLb = Enumerable.FirstOrDefault(instance.Kalend.DefinicjeStref.WgKodu["LB"]);
            if (okres == FromTo.Empty)
                throw new ArgumentException();
            // The calendar and night settings come from the history entry on the last day of the
            // range and apply to every day in it.
            PracHistoria ph = prac.Historia[okres.To];
            Kalendarz kalendarz = ph.Etat.Kalendarz;
            // The range is loaded before days are read from the calculator by date.
            pracy.LoadOkres(okres);
            DefinicjaStrefy strefyNocne;
            Time nocLimit;
            FromTimes nocOkres;
            InitNocne(ph, out strefyNocne, out nocLimit, out nocOkres, out var fullLog, pracy);
            Time razem = Time.Zero;
            Date date = okres.From;
            while (date <= okres.To)
            {
                Dzien dzien = pracy[date];
                pracy.Test(dzien, okres);
                if (Filter(dzien, conditions))
                {
                    Time nocneDnia;
                    Time nocneOng = Time.Zero;
                    if (dzien.Tag is ZestawieniePracy)
                    {
                        nocneDnia = dzien[strefyNocne];
                        // A summary day covers several days, so the loop jumps to the end of its
                        // range. The date++ below then moves to the day after it.
                        date = ((ZestawieniePracy)dzien.Tag).Okres.To;
                    }
                    else
                        nocneDnia = dzien[strefyNocne];
                    // A summary day with no stored value counts as zero instead of being rebuilt.
                    if (nocneDnia == Time.Empty && kalendarz.Nocne.Rozliczaj)
                    {
                        if (dzien.Tag is ZestawieniePracy)
                            nocneDnia = Time.Zero;
                        else
                        {
                            FromTimes czasyLiczone = FromTimes.Empty;
                            FromTimes czasyOng = FromTimes.Empty;
                            // Calendar zones that count as work, except those with codes D and LB,
                            // make up the time checked against the night window.
                            foreach (Dzien.Strefa strefa in (IEnumerable<IStrefaExt>)dzien)
                            {
                                if (strefa.Definicja.Wchodzi && strefa.Definicja != strefyD && strefa.Definicja != strefyLb)
                                    czasyLiczone = czasyLiczone.Add((FromTime)strefa);
                            }
                            DzienPracy dzienPracy = prac.DniPracy[date];
                            if (dzienPracy != null)
                            {
                                // From the recorded work day, ONG spans are gathered separately
                                // for deduction, while OWP and PNDW spans are added to the counted
                                // time. OWP and ONG take their start from the OdGodziny feature,
                                // and PNDW from its OdGodziny field.
                                foreach (StrefaPracy strefaPracy in dzienPracy.Strefy)
                                {
                                    if (strefaPracy.Definicja == strefyOng)
                                        czasyOng = czasyOng.Add(new FromTime(strefaPracy.Features.GetTime("OdGodziny"), strefaPracy.Czas));
                                    if (strefaPracy.Definicja == strefyOwp)
                                        czasyLiczone = czasyLiczone.Add(new FromTime(strefaPracy.Features.GetTime("OdGodziny"), strefaPracy.Czas));
                                    if (strefaPracy.Definicja == strefyPndw)
                                        czasyLiczone = czasyLiczone.Add(new FromTime(strefaPracy.OdGodziny, strefaPracy.Czas));
                                }
                                StrefaPracy strefaPracyLb = Enumerable.FirstOrDefault(dzienPracy.Strefy, x => x.Definicja == strefyLb);
                                // When the whole work day is ONG time, an LB zone exists and the
                                // ONG spans end elsewhere than the counted spans, a span as long
                                // as the LB zone is appended right after ONG. That span is then
                                // deducted too.
                                if (dzienPracy.Czas == czasyOng.Time && strefaPracyLb != null && czasyOng.To != czasyLiczone.To)
                                    czasyOng = czasyOng.Add(new FromTime(czasyOng.To, strefaPracyLb.Czas));
                            }
                            // Only the parts inside the night window count, and each figure is
                            // capped at the limit. Example: with an 8h limit, 9h counted and 2h
                            // ONG give 8h − 2h = 6h.
                            nocneDnia = czasyLiczone.Intersection(nocOkres).Time;
                            nocneOng = czasyOng.Intersection(nocOkres).Time;
                            nocneDnia = nocneDnia > nocLimit ? nocLimit : nocneDnia;
                            nocneOng = nocneOng > nocLimit ? nocLimit : nocneOng;
                        }
                    }
                    razem += nocneDnia;
                    razem -= nocneOng;
                    // An empty value, left when nothing was rebuilt, is logged as zero, and only
                    // positive days are traced.
                    Time curr = nocneDnia == Time.Empty ? Time.Zero : nocneDnia - nocneOng;
                    if (curr > Time.Zero)
                        Log(date, curr);
                    date++;
                }
                else
                    date++;
            }
            return razem;
        }

        /// <summary>
        /// Sums night hours from the NP zones of recorded work days only, intersected with the
        /// night window and capped at the limit each day. Days with no work record add nothing.
        /// </summary>
        public static Time NocneNadgodziny(FromTo okres, Pracownik prac)
        {
            KalkulatorPracy pracy = new KalkulatorPracy(prac);
            Item[] item = new Item[0];
            DefinicjaStrefy strefyNp = Enumerable.FirstOrDefault(KadryModule.GetInstance((ISessionable)prac.Session).Kalend.DefinicjeStref.WgKodu["NP"]);
            if (okres == FromTo.Empty)
                throw new ArgumentException();
            PracHistoria ph = prac.Historia[okres.To];
            pracy.LoadOkres(okres);
            Time nocLimit;
            FromTimes nocOkres;
            InitNocneNadgodziny(ph, out nocLimit, out nocOkres);
            Time razem = Time.Zero;
            Date date = okres.From;
            while (date <= okres.To)
            {
                Dzien d = pracy[date];
                pracy.Test(d, okres);
                if (Filter(d, item))
                {
                    FromTimes fromTimes = FromTimes.Empty;
                    DzienPracy dzienPracy = prac.DniPracy[date];
                    if (dzienPracy != null)
                    {
                        foreach (StrefaPracy strefaPracy in dzienPracy.Strefy)
                        {
                            if (strefaPracy.Definicja == strefyNp)
                                fromTimes = fromTimes.Add(new FromTime(strefaPracy.OdGodziny, strefaPracy.Czas));
                        }
                    }
                    Time noc = fromTimes.Intersection(nocOkres).Time;
                    Time curr = noc > nocLimit ? nocLimit : noc;
                    razem += curr;
                    if (curr > Time.Zero)
                        Log(date, curr);
                    ++date;
                }
                else
                    ++date;
            }
            return razem;
        }

        /// <summary>
        /// Writes one trace line per day under the category "Naliczenie nocne".
        /// </summary>
        public static void Log(Date data, Time czasNocne)
        {
            Trace.WriteLine($"Dzień - {data}, Czas Nocne: {czasNocne}", "Naliczenie nocne");
        }
    }

    public class ToolsNdo
    {
        /// <summary>
        /// Only free days and holidays are examined; other day types return zero. NOD time is
        /// returned only when the day also has NP or PNt time. Example: 3h NOD with 2h NP gives 3h,
        /// while 3h NOD alone gives 0.
        /// </summary>
        public static Time GetNdoTime(Dzien dzien, Session ses)
        {
            KadryModule instance = KadryModule.GetInstance((ISessionable)ses);
            DefinicjaStrefy nocne1 = Enumerable.FirstOrDefault<DefinicjaStrefy>((IEnumerable<DefinicjaStrefy>)instance.Kalend.DefinicjeStref.WgKodu["NOD"]);
            DefinicjaStrefy nocne2 = Enumerable.FirstOrDefault<DefinicjaStrefy>((IEnumerable<DefinicjaStrefy>)instance.Kalend.DefinicjeStref.WgKodu["NP"]);
            DefinicjaStrefy nocne3 = Enumerable.FirstOrDefault<DefinicjaStrefy>((IEnumerable<DefinicjaStrefy>)instance.Kalend.DefinicjeStref.WgKodu["PNt"]);
            Time zero1 = Time.Zero;
            Time zero2 = Time.Zero;
            switch (dzien.Definicja.Typ)
            {
                case TypDnia.Wolny:
                case TypDnia.Święto:
                    foreach (Dzien.Strefa strefa in dzien)
                    {
                        if (strefa.Definicja == nocne1)
                            zero1 += strefa.Czas;
                        if (strefa.Definicja == nocne2)
                            zero2 += strefa.Czas;
                        if (strefa.Definicja == nocne3)
                            zero2 += strefa.Czas;
                    }
                    break;
            }
            if (zero2 > Time.Zero && zero1 > Time.Zero)
                return zero1;
            return Time.Zero;
        }
    }

    /// <summary>
    /// Overtime summary split into 50%, 100% and SW hours. n100Doba is the daily share already
    /// inside n100, so N100Okres is their difference and Razem leaves n100Doba out.
    /// </summary>
    public struct ZestawienieNadgodzin
	{
        /// <summary>
        /// All-zero summary, returned for empty ranges.
        /// </summary>
        public static ZestawienieNadgodzin Zero;

        static ZestawienieNadgodzin()
        {
            Zero = new ZestawienieNadgodzin(Time.Zero, Time.Zero, Time.Zero, Time.Zero, false);
        }

        internal Time n50, n100, nSW, n100Doba /* n100 dobowe */;
		internal bool swSob;

		private ZestawienieNadgodzin(Time n50, Time n100, Time nSW, Time n100Doba, bool swSob)
		{
			this.n50 = n50;
			this.n100 = n100;
			this.nSW = nSW;
            this.n100Doba = n100Doba;
			this.swSob = swSob;
		}

		public bool SwSob => swSob;

		public Time N50 => n50;

		public Time N100 => n100;

		public Time NSW => nSW;

        public Time N100Doba => n100Doba;

        public Time N100Okres => N100 - N100Doba;

		public Time Razem => N50 + N100 + NSW;

		/// <summary>
		/// Sums the amounts field by field. swSob is not combined but taken from the right operand;
		/// the same holds for subtraction.
		/// </summary>
		public static ZestawienieNadgodzin operator + (ZestawienieNadgodzin a, ZestawienieNadgodzin b)
		{
			return new ZestawienieNadgodzin(a.n50 + b.n50, a.n100 + b.n100, a.nSW + b.nSW, a.n100Doba + b.n100Doba, b.swSob);
		}

		public static ZestawienieNadgodzin operator - (ZestawienieNadgodzin a, ZestawienieNadgodzin b)
		{
			return new ZestawienieNadgodzin(a.n50 - b.n50, a.n100 - b.n100, a.nSW - b.nSW, a.n100Doba - b.n100Doba, b.swSob);
		}

		public override string ToString()
		{
			// Placeholder {3} prints the daily 100% share inside the 100% entry. The periodic
			// share gets only a label, not a value.
			return string.Format("50%: {0}, 100%: {1} (dobowe: {3}, okresowe), SW: {2}", N50, N100, NSW, N100Doba);
		}
	}
}
