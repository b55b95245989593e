// Stand-in for the host's payroll algorithms (Soneta.Place): the algorithm base class, the payroll
// functions the add-on calls, and a plain version of the host's own leave calculations used before
// March 2021. Written from how the add-on uses them.
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace Soneta.Place
{
    /// <summary>Base of a payroll element's algorithm: the host calls Podstawa, then Wartosc.</summary>
    public class AlgorytmBase
    {
        public AlgorytmBase(Pracownik pracownik) => this.Pracownik = pracownik;

        public Pracownik Pracownik { get; }

        public virtual void Podstawa(WypElement element, WypSkladnik skladnik)
        {
        }

        public virtual Currency Wartosc(WypElement element, WypSkladnik skladnik) => (Currency)skladnik.Wartosc;
    }

    public class AlgorytmyPłacowe
    {
        /// <summary>The minimum monthly wage on the date, from the payroll configuration.</summary>
        public static Currency NajniższeWynagrodzenie(Pracownik pracownik, Date data) =>
            new Currency(PlaceModule.GetInstance(pracownik).Config.Wynagrodzenia.NajniższeWynagrodzenie[data]);

        public static DoubleCy NajniższeWynagrodzenie1h(Pracownik pracownik, Date data) => NajniższeWynagrodzenie1h(pracownik, data, false);

        /// <summary>The minimum wage per hour of the month's norm (the code norm when normatywna).</summary>
        public static DoubleCy NajniższeWynagrodzenie1h(Pracownik pracownik, Date data, bool normatywna)
        {
            var etat = pracownik[data].Etat;
            var miesiąc = new YearMonth(data);
            var norma = normatywna
                ? KalkulatorKodeksowy.NormaWym(etat.Wymiar, etat.Kalendarz.NormaDobowa, miesiąc)
                : pracownik.Czasy.KalkPlanu.NormaKodeksowaWym(etat.Wymiar, etat.Kalendarz.NormaDobowa, miesiąc);
            return NajniższeWynagrodzenie(pracownik, data) / norma.Czas;
        }

        /// <summary>The grade's nominal monthly pay; an hourly rate times the month's code norm.</summary>
        public static DoubleCy ZasadniczeNominalne(Pracownik pracownik, Date data)
        {
            var etat = pracownik[data].Etat;
            var stawka = (DoubleCy)etat.Zaszeregowanie.AktualnaStawka(data);
            if (etat.Zaszeregowanie.RodzajStawki != RodzajStawkiZaszeregowania.Godzinowa)
                return stawka;
            return stawka * KalkulatorKodeksowy.NormaWym(etat.Wymiar, etat.Kalendarz.NormaDobowa, new YearMonth(data)).Czas;
        }
    }

    /// <summary>Arguments of an element script's PrzeliczPodstawęUrlopu function.</summary>
    public class PrzeliczPodstawęUrlopuArgs
    {
        public PrzeliczPodstawęUrlopuArgs(WypElement element, WypElement current)
        {
            this.Element = element;
            this.Current = current;
        }

        public WypElement Element { get; }

        public WypElement Current { get; }

        public DoubleCy Podstawa { get; set; }

        public DoubleCy Aktualna { get; set; }
    }

    /// <summary>
    /// Plain stand-in of the host's own holiday-pay calculation (used before March 2021): the grade's
    /// hourly rate as Podstawa1 and the absence's norm as Czas and Dni.
    /// </summary>
    public class NaliczanieWypoczynkowy
    {
        private readonly WypElement element;
        private readonly WypSkladnik skladnik;

        public NaliczanieWypoczynkowy(WypElement element, WypSkladnik skladnik)
        {
            this.element = element;
            this.skladnik = skladnik;
        }

        public void NaliczPodstawy()
        {
            var data = this.skladnik.Okres.To;
            var etat = this.element.Pracownik[data].Etat;
            var stawka = (DoubleCy)etat.Zaszeregowanie.AktualnaStawka(data);
            this.skladnik.Podstawa1 = etat.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.Godzinowa
                ? stawka
                : etat.Zaszeregowanie.AktualnaStawka(data) / KalkulatorKodeksowy.NormaWym(etat.Wymiar, etat.Kalendarz.NormaDobowa, new YearMonth(data)).Czas;
            this.skladnik.Podstawa2 = DoubleCy.Zero;
            var norma = this.element is WypElementNieobecność nieobecność
                ? OkresNieobecności.Norma(this.element.Pracownik.Czasy.KalkPlanu, nieobecność.Nieobecność, this.skladnik.Okres)
                : CzasDni.Empty;
            this.skladnik.Czas = norma.Czas;
            this.skladnik.Dni = norma.Dni;
        }
    }

    /// <summary>Plain stand-in of the host's own occasional-leave calculation (used before March 2021), as above.</summary>
    public class NaliczanieOkolicznosciowy : NaliczanieWypoczynkowy
    {
        public NaliczanieOkolicznosciowy(WypElement element, WypSkladnik skladnik) : base(element, skladnik)
        {
        }
    }
}
