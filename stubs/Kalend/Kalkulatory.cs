// Stand-in for the host's plan, work, calendar and code-norm calculators (Soneta.Kalend): plain sums
// over the employee's calendar, recorded days and absences. Written from how the add-on uses them.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Types;

namespace Soneta.Kalend
{
    /// <summary>The planned days of a calendar (full-time norm).</summary>
    public class KalkulatorKalendarza
    {
        private readonly Kalendarz kalendarz;

        public KalkulatorKalendarza(Kalendarz kalendarz) => this.kalendarz = kalendarz;

        public void LoadOkres(FromTo okres)
        {
        }

        public Dzien this[Date data]
        {
            get
            {
                var definicja = this.kalendarz.DzieńTygodnia(data);
                var czas = definicja.Typ == TypDnia.Pracy ? this.kalendarz.NormaDobowa : Time.Zero;
                return new Dzien(definicja, czas, Enumerable.Empty<Dzien.Strefa>(), Enumerable.Empty<Nieobecnosc>());
            }
        }
    }

    /// <summary>The employee's plan: the calendar valid on each day, at the contract's daily norm.</summary>
    public class KalkulatorPlanu
    {
        private readonly Pracownik pracownik;

        internal KalkulatorPlanu(Pracownik pracownik) => this.pracownik = pracownik;

        public void LoadOkres(FromTo okres)
        {
        }

        public Dzien this[Date data]
        {
            get
            {
                var etat = this.pracownik[data].Etat;
                var definicja = etat.Kalendarz.DzieńTygodnia(data);
                var czas = definicja.Typ == TypDnia.Pracy && etat.OkresZatrudnienia.Contains(data) ? etat.NormaDobowa : Time.Zero;
                return new Dzien(definicja, czas, Enumerable.Empty<Dzien.Strefa>(), Enumerable.Empty<Nieobecnosc>());
            }
        }

        public CzasDni Norma(FromTo okres) => Suma(okres.Select(d => this[d]));

        public CzasDni Norma(FromTo okres, DzienFilter filtr) => Suma(okres.Select(d => this[d]).Where(filtr.Spełnia));

        /// <summary>The code norm of the month at the given post size and daily norm, on the working days of the employee's calendar.</summary>
        public CzasDni NormaKodeksowaWym(Fraction wymiar, Time normaDobowa, YearMonth miesiąc)
        {
            var dni = ((FromTo)miesiąc).Count(d => this.pracownik[d].Etat.Kalendarz.DzieńTygodnia(d).Typ == TypDnia.Pracy);
            return new CzasDni(normaDobowa * ((double)wymiar * dni), dni);
        }

        internal static CzasDni Suma(IEnumerable<Dzien> dni)
        {
            var lista = dni.ToList();
            return new CzasDni(lista.Aggregate(Time.Zero, (t, d) => t + d.Czas), lista.Count(d => d.Czas > Time.Zero));
        }
    }

    public class KalkulatorPracyBase
    {
        protected KalkulatorPracyBase(Pracownik pracownik, Log log)
        {
            this.Pracownik = pracownik;
            this.Log = log ?? new Log();
            this.Plan = pracownik.Czasy.KalkPlanu;
        }

        public Pracownik Pracownik { get; }

        public Log Log { get; }

        public KalkulatorPlanu Plan { get; }

        /// <summary>The worked day: the recorded zones, or the plan less absences when nothing is recorded.</summary>
        public Dzien this[Date data]
        {
            get
            {
                var plan = this.Plan[data];
                var nieobecności = this.Pracownik.Nieobecnosci.Where(n => n.Okres.Contains(data)).ToList();
                var dzienPracy = this.Pracownik.DniPracy[data];
                if (dzienPracy != null)
                    return new Dzien(plan.Definicja, dzienPracy.Czas, dzienPracy.Strefy.Select(s => new Dzien.Strefa(s)), nieobecności);
                var czas = plan.Czas;
                foreach (var n in nieobecności)
                    czas = n.Całodzienna() || n.CzasCzęściowy > czas ? Time.Zero : czas - n.CzasCzęściowy;
                return new Dzien(plan.Definicja, czas, Enumerable.Empty<Dzien.Strefa>(), nieobecności);
            }
        }

        public IEnumerable<Dzien> this[FromTo okres] => okres.Select(d => this[d]).ToList();

        public void LoadOkres(FromTo okres)
        {
        }

        public void Test(Dzien dzien, FromTo okres)
        {
        }

        public CzasDni Praca(FromTo okres) => KalkulatorPlanu.Suma(this[okres]);

        public CzasDni Praca(FromTo okres, DzienFilter filtr) => KalkulatorPlanu.Suma(this[okres].Where(filtr.Spełnia));

        public CzasDni PracaRozliczana(FromTo okres) => this.Praca(okres);

        public Odchylka Odchylki(FromTo okres) => new Odchylka();

        public IEnumerable<Nieobecnosc> Nieobecnosci(FromTo okres) => this.Pracownik.Nieobecnosci.Where(n => n.Okres.IsIntersected(okres)).ToList();

        /// <summary>The planned time and days that absences cover in the period.</summary>
        public CzasDni NormaNie(FromTo okres) => this.Nieobecnosci(okres)
            .Aggregate(CzasDni.Empty, (suma, n) => suma + OkresNieobecności.Norma(this.Plan, n, okres));
    }

    public class KalkulatorPracy : KalkulatorPracyBase
    {
        public KalkulatorPracy(Pracownik pracownik) : base(pracownik, null)
        {
        }

        public KalkulatorPracy(Pracownik pracownik, Log log) : base(pracownik, log)
        {
        }

        public KalkulatorPracy(Pracownik pracownik, bool flag) : base(pracownik, null)
        {
        }

        public CzasDni PracaRozliczana(Periods okresy) => okresy.Aggregate(CzasDni.Empty, (suma, o) => suma + this.Praca(o));
    }

    public class KalkulatorPracownika
    {
        public KalkulatorPracownika(Pracownik pracownik) => this.KalkPracy = new KalkulatorPracy(pracownik);

        public KalkulatorPracy KalkPracy { get; }
    }

    /// <summary>The code norm of a month, without any calendar: Monday to Friday are working days.</summary>
    public static class KalkulatorKodeksowy
    {
        private static int DniRobocze(YearMonth miesiąc) => ((FromTo)miesiąc).Count(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday);

        public static CzasDni Norma(YearMonth miesiąc) => new CzasDni(new Time(8, 0) * DniRobocze(miesiąc), DniRobocze(miesiąc));

        public static CzasDni NormaWym(Fraction wymiar, Time normaDobowa, YearMonth miesiąc) => new CzasDni(normaDobowa * ((double)wymiar * DniRobocze(miesiąc)), DniRobocze(miesiąc));
    }

    /// <summary>Base of the add-on's calculators: the employee, the log and the time-tracking module.</summary>
    public class ModuleBase
    {
        public ModuleBase(Pracownik pracownik, Log log, string name)
        {
            this.Log = log ?? new Log();
            this.Module = KalendModule.GetInstance(pracownik);
        }

        public Log Log { get; }

        public KalendModule Module { get; }
    }

    public interface IKalkulatorNadgodzinService
    {
        Time WyliczNormęDobową(PracHistoria ph, Kalendarz kalendarz, KalkulatorPlanu plan, Date data);

        Time WyliczNormęZaOkresNieobecności(PracHistoria ph, Kalendarz kalendarz, KalkulatorPracy praca, FromTo okres);
    }

    public interface IKalkulatorNadgodzinService2 : IKalkulatorNadgodzinService
    {
        Time WyliczPodstawęZaOkres(PracHistoria ph, Kalendarz kalendarz, KalkulatorPracy praca, FromTo okres);
    }

    /// <summary>The service the host hands in: it overrides nothing (Time.Empty), so the built-in rules apply.</summary>
    internal class KalkulatorNadgodzinService : IKalkulatorNadgodzinService
    {
        public Time WyliczNormęDobową(PracHistoria ph, Kalendarz kalendarz, KalkulatorPlanu plan, Date data) => Time.Empty;

        public Time WyliczNormęZaOkresNieobecności(PracHistoria ph, Kalendarz kalendarz, KalkulatorPracy praca, FromTo okres) => Time.Empty;
    }
}
