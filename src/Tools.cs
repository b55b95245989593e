/*
 * Static payroll helpers that produce hourly base rates and time totals. Rate helpers divide
 * either the employee's pay rate or a sum of allowance bases by a monthly code norm. For employees
 * with a moderate or significant disability, that norm comes from NormaWym using their job
 * fraction and daily norm; otherwise it is the standard monthly norm multiplied by the job
 * fraction. A zero norm gives a zero rate. Time helpers find zone definitions by code through the
 * personnel module and add up zone times day by day.
 */
using dorbenor.timetracking.place.Model;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace dorbenor.timetracking.place
{
    public static class Tools
    {
        /// <summary>
        /// Takes the employee's history record at the end of the element's period.
        /// </summary>
        internal static DoubleCy PodstawaNormaKodeksowa(WypElement element)
        {
            // The rate is formatted with the current culture and parsed back with the same
            // culture, giving a plain double.
            double stawka = double.Parse(element.Pracownik[element.Okres.To].Etat.Zaszeregowanie.Stawka.Value.ToString(CultureInfo.CurrentCulture));
            PracHistoria pracHistoria = element.Pracownik[element.Okres.To];

            if (pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.Umiarkowany ||
                pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.Znaczny)
            {
                // NormaWym already reflects the job fraction, so this branch divides the rate
                // without multiplying by Wymiar.
                CzasDni norma = KalkulatorKodeksowy.NormaWym(pracHistoria.Etat.Wymiar, pracHistoria.Etat.Kalendarz.NormaDobowa, element.Okres.ToYearMonth());
                // Guards the division below; a month with no norm hours yields a zero rate.
                if (norma.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }
                return new DoubleCy(stawka / norma.Czas.TotalHours);
            }

            CzasDni norma2 = KalkulatorKodeksowy.Norma(element.Okres.ToYearMonth());

            if (norma2.Czas == Time.Zero)
            {
                return DoubleCy.Zero;
            }

            // Example: a rate of 4000, a 168-hour norm and a fraction of 0.5 give 4000 / (168 ×
            // 0.5) ≈ 47.62 per hour.
            return new DoubleCy(stawka / (norma2.Czas.TotalHours * (double)element.Pracownik[element.Okres.To].Etat.Wymiar));
        }

        /// <summary>
        /// Same calculation as the overload above, but it takes the history date and the month from
        /// the given period.
        /// </summary>
        internal static DoubleCy PodstawaNormaKodeksowa(WypElement element, FromTo okres)
        {
            double stawka = double.Parse(element.Pracownik[okres.To].Etat.Zaszeregowanie.Stawka.Value.ToString(CultureInfo.CurrentCulture));
            PracHistoria pracHistoria = element.Pracownik[okres.To];

            if (pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.Umiarkowany ||
                pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.Znaczny)
            {
                CzasDni norma = KalkulatorKodeksowy.NormaWym(pracHistoria.Etat.Wymiar, pracHistoria.Etat.Kalendarz.NormaDobowa, okres.ToYearMonth());
                if (norma.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }
                return new DoubleCy(stawka / norma.Czas.TotalHours);
            }

            CzasDni norma2 = KalkulatorKodeksowy.Norma(okres.ToYearMonth());
            if (norma2.Czas == Time.Zero)
            {
                return DoubleCy.Zero;
            }

            return new DoubleCy(stawka / (norma2.Czas.TotalHours * (double)element.Pracownik[okres.To].Etat.Wymiar));
        }

        /// <summary>
        /// Adds up the times of NP and PNt zones in one calendar day.
        /// </summary>
        public static Time GetNPTimeRozliczeniaDobowe(Dzien dzien, Session ses)
        {
            KadryModule kadryModule = KadryModule.GetInstance(ses);
            // If a code has no definition, FirstOrDefault yields null.
            DefinicjaStrefy kodStref = kadryModule.Kalend.DefinicjeStref.WgKodu["NP"].FirstOrDefault();
            DefinicjaStrefy kodStrefwypPracyPrzesuniecie = kadryModule.Kalend.DefinicjeStref.WgKodu["PNt"].FirstOrDefault();
            Time result = Time.Zero;

            foreach (Dzien.Strefa item in dzien)
            {
                if (item.Definicja == kodStref)
                {
                    result += item.Czas;
                }
                if (item.Definicja == kodStrefwypPracyPrzesuniecie)
                {
                    result += item.Czas;
                }
            }
            // A total that is not positive is returned as zero.
            if (result > Time.Zero)
            {
                return result;
            }
            return Time.Zero;
        }


        /// <summary>
        /// Sums the NDO and NP zone times of recorded work days that are working days in the plan
        /// and not Sundays. A day counts only when that day's calendar has the NadgodzinyBezDoplaty
        /// feature enabled.
        /// </summary>
        public static Time OdchyłkiDoNadgodzinBezDoplaty(FromTo okres, Pracownik pracownik)
        {
            Time odchylki = Time.Zero;
            KalkulatorPlanu kalkPlanu = pracownik.Czasy.KalkPlanu;
            // Loads the plan for the whole period before any day is looked up in it.
            kalkPlanu.LoadOkres(okres);

            // A zone qualifies when its definition code appears in this array.
            string[] nadgodzinyNDOStrefy = new string[3] { "NDO", "NP", "" };

            foreach (Date dzien in okres)
            {
                Dzien dzienKalend = kalkPlanu[dzien];
                DzienPracy dzienPracy = pracownik.DniPracy[dzien];
                if (dzienPracy != null)
                {
                    // Days with no work record are skipped entirely.
                    if (dzienKalend.Definicja.Typ == TypDnia.Pracujący && dzien.DayOfWeek != DayOfWeek.Sunday)
                    {
                        if (pracownik[dzien].Etat.Kalendarz.Features.GetBool("NadgodzinyBezDoplaty"))
                        {
                            IEnumerable<StrefaPracy> strefas = dzienPracy.Strefy.Where((StrefaPracy x) => nadgodzinyNDOStrefy.Contains(x.Definicja.Kod));
                            foreach (StrefaPracy item in strefas)
                            {
                                odchylki += item.Czas;
                            }
                        }
                    }
                }
            }

            return odchylki;
        }

        /// <summary>
        /// Returns the accounted time minus the plan norm for the period. Example: 150 h worked, 8
        /// h of absence and a 160 h norm give 158 − 160 = −2 h, so the result can be negative.
        /// </summary>
        public static Time OdchyłkiDoNadgodzin(FromTo okres, Pracownik pracownik)
        {
            Time odchylki = Time.Zero;
            KalkulatorPlanu kalkPlanu = pracownik.Czasy.KalkPlanu;
            kalkPlanu.LoadOkres(okres);

            foreach (Date dzien in okres)
            {
                Dzien dzienKalend = kalkPlanu[dzien];
                DzienPracy dzienPracy = pracownik.DniPracy[dzien];
                // A day with no work record counts its full planned time.
                if (dzienPracy == null)
                {
                    odchylki += dzienKalend.Czas;
                    continue;
                }
               

                foreach (Nieobecnosc nieobecnosc in pracownik.Czasy.KalkPracy.Nieobecnosci(new FromTo(dzien, dzien)))
                {
                    // A partial absence adds its own time; an all-day absence adds the day's
                    // planned time.
                    if (nieobecnosc.Całodzienna() == false )
                    {
                        odchylki += nieobecnosc.Czas;
                    }
                    else if (nieobecnosc.Całodzienna())
                    {
                        odchylki += dzienKalend.Czas;
                    }
                    
                }
                
                // Recorded work time plus the NOD/PNDW (and ZWP) zone time is added for every day
                // that has a work record.
                odchylki += dzienPracy.Czas;
                odchylki += GetNdoAllDayTime(dzienPracy, pracownik.Session);

            }

            // The norm is taken from the same plan loaded at the start.
            CzasDni norma = kalkPlanu.Norma(okres);
            return odchylki - norma.Czas;
        }

        /// <summary>
        /// Sums the NOD and PNDW zone times of a work day, and adds ZWP zones when a ZWP definition
        /// is found.
        /// </summary>
        public static Time GetNdoAllDayTime(DzienPracy dzien, Session ses)
        {

            KadryModule kadryModule = KadryModule.GetInstance(ses);

            DefinicjaStrefy ndo;
            DefinicjaStrefy pndw;
            DefinicjaStrefy zwp;
            try
            {
                zwp = kadryModule.Kalend.DefinicjeStref.WgKodu["ZWP"].FirstOrDefault();
            }
            catch (Exception)
            {
                // If the lookup by code throws, the definition is fetched by a fixed identifier
                // instead.
                zwp = kadryModule.Kalend.DefinicjeStref[new Guid("d5ad8389-a2aa-4085-842e-0e0a473baa4f")];
            }

            // A definition that is still null after both lookups limits the sum to NOD and PNDW.
            if (zwp != null)
            {
                ndo = kadryModule.Kalend.DefinicjeStref.WgKodu["NOD"].FirstOrDefault();
                pndw = kadryModule.Kalend.DefinicjeStref.WgKodu["PNDW"].FirstOrDefault();
                return dzien.Strefy.Where((StrefaPracy strefa) => strefa.Definicja == ndo || strefa.Definicja == pndw || strefa.Definicja == zwp).Aggregate(Time.Zero, (Time current, StrefaPracy strefa) => current + strefa.Czas);
            }

            ndo = kadryModule.Kalend.DefinicjeStref.WgKodu["NOD"].FirstOrDefault();
            pndw = kadryModule.Kalend.DefinicjeStref.WgKodu["PNDW"].FirstOrDefault();

            return dzien.Strefy.Where((StrefaPracy strefa) => strefa.Definicja == ndo || strefa.Definicja == pndw).Aggregate(Time.Zero, (Time current, StrefaPracy strefa) => current + strefa.Czas);
        }

        /// <summary>
        /// Turns the employee's qualifying allowances into an hourly amount, using the same norm
        /// rules as PodstawaNormaKodeksowa.
        /// </summary>
        public static DoubleCy DodatekDoPostawyDodatek(WypElement element, FromTo okres)
        {
            // These are the elements configured to count toward the base of this element's
            // definition.
            var Elementy = TimeTrackingPlaceModule.GetInstance(element.Session).DodatkiPodstawa.WgElementWyplaty[element.Definicja].ToList().Select(x => x.ElementWliczany).ToList();
            Dodatek[] dodatki = element.Pracownik.Dodatki.Cast<Dodatek>().ToArray();
            double sumaDodatkow = 0;
            foreach (var item in dodatki)
            {
                // The history record at the period end must cover the whole period, not just part
                // of it.
                var isDodatek = item.Historia[okres.To].Okres.Contains(okres);
                if (isDodatek)
                {
                    // Records without an element or an algorithm are skipped.
                    if (item.Historia[okres.To]?.Element?.Algorytm != null)
                    {
                        if (Elementy.Contains(item.Historia[okres.To].Element))
                        {
                            sumaDodatkow += double.Parse(item.Historia[okres.To].Podstawa.Value.ToString(CultureInfo.CurrentCulture));
                        }
                    }

                }
            }

            PracHistoria pracHistoria = element.Pracownik[okres.To];
            if (pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.Umiarkowany ||
                pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.Znaczny)
            {
                CzasDni norma = KalkulatorKodeksowy.NormaWym(pracHistoria.Etat.Wymiar, pracHistoria.Etat.Kalendarz.NormaDobowa, okres.ToYearMonth());
                if (norma.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }          
                return new DoubleCy(sumaDodatkow / norma.Czas.TotalHours);
            }

            CzasDni norma2 = KalkulatorKodeksowy.Norma(okres.ToYearMonth());
            if (norma2.Czas == Time.Zero)
            {
                return DoubleCy.Zero;
            }
            
            // Example: allowances of 600, a 160-hour norm and a full-time fraction of 1 give 600 /
            // 160 = 3.75 per hour.
            return new DoubleCy(sumaDodatkow / (norma2.Czas.TotalHours * (double)element.Pracownik[okres.To].Etat.Wymiar));
        }
    }
}
