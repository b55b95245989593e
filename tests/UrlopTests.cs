using dorbenor.timetracking.place.Nieobecnosci;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using Xunit;

namespace dorbenor.timetracking.place.Tests
{
    /// <summary>
    /// Holiday pay and occasional leave pay as the host calls them: the algorithm of the
    /// leave element gets Podstawa, then Wartosc. The grade salary 5000 counts at nominal value over
    /// the month's norm; a variable bonus counts averaged.
    /// </summary>
    public class UrlopTests
    {
        private static readonly FromTo DniUrlopu = new FromTo(new Date(2026, 3, 2), new Date(2026, 3, 3));

        private const double ZasadniczeNaGodzine = 5000.0 / 176;

        [Fact]
        public void UrlopWypoczynkowyMaStawkeZWynagrodzeniaNominalnegoINormeNieobecnosci()
        {
            var dane = DaneZZasadniczym(new Date(2025, 12, 1), new Date(2026, 3, 1));
            MaStawkeZasadniczegoZaDwaDni(Licz(new JakUrlopWyp(dane.Pracownik), Urlop(dane, DniUrlopu)));
        }

        [Fact]
        public void UrlopOkolicznosciowyMaStawkeZElementowMiesiacaINormeNieobecnosci()
        {
            var dane = DaneZZasadniczym(new Date(2026, 3, 1), new Date(2026, 3, 1));
            MaStawkeZasadniczegoZaDwaDni(Licz(new JakUrlopOkol(dane.Pracownik), Urlop(dane, DniUrlopu)));
        }

        [Fact]
        public void ZasadniczeWchodziNominalnieAZmienneSrednio()
        {
            var dane = DaneZZasadniczym(new Date(2025, 12, 1), new Date(2026, 2, 1));
            var marzec = dane.Element(dane.Zasadnicze, Dane.Marzec);
            marzec.Wartosc = 4545.45m;
            marzec.Nominalna = 5000;
            var premia = Premia(dane, false);
            Wyplac(dane, premia, new Date(2025, 12, 1), new Date(2026, 2, 1), 600);
            Wyplac(dane, premia, new Date(2026, 3, 1), new Date(2026, 3, 1), 900);
            var urlop = Urlop(dane, DniUrlopu);

            // Holiday: the premium of December to February over their 184 + 176 + 160 hours worked.
            Assert.Equal(ZasadniczeNaGodzine + 1800.0 / 520, Licz(new JakUrlopWyp(dane.Pracownik), urlop).Item1.Podstawa1.Value, 6);
            // Occasional leave: the premium of March over its 160 hours worked (176 less the leave).
            Assert.Equal(ZasadniczeNaGodzine + 900.0 / 160, Licz(new JakUrlopOkol(dane.Pracownik), urlop).Item1.Podstawa1.Value, 6);
        }

        [Fact]
        public void OkolicznosciowyWgDatyWyplatyPomijaElementyLiczonePozniej()
        {
            var dane = DaneZZasadniczym(new Date(2026, 3, 1), new Date(2026, 3, 1));
            dane.Place.Config.Nieobecności.UrlopOkolicznościowy.WgDatyWypłaty = true;
            var premia = dane.Element(Premia(dane, false), Dane.Marzec);
            var nagroda = dane.Element(dane.Definicja(6, "Nagroda"), Dane.Marzec);
            nagroda.Definicja.Algorytm.Priorytet = 30;
            nagroda.Definicja.Nieobecnosci.Urlop.Typ = TypPodstawyUrlopu.KwotaWyplaconaZNieobec;
            (premia.Wartosc, nagroda.Wartosc) = (900, 1600);
            premia.Data = nagroda.Data = new Date(2026, 3, 10);

            var (skladnik, _) = Licz(new JakUrlopOkol(dane.Pracownik), Urlop(dane, DniUrlopu));

            Assert.Equal(ZasadniczeNaGodzine + 900.0 / 160, skladnik.Podstawa1.Value, 6);
        }

        [Fact]
        public void ElementyOZnacznychWahaniachDochodzaDoZwyklychZeSwoichMiesiecy()
        {
            var dane = DaneZZasadniczym(new Date(2025, 12, 1), new Date(2026, 3, 1));
            Wyplac(dane, Premia(dane, false), new Date(2025, 12, 1), new Date(2026, 2, 1), 600);
            var prowizja = Premia(dane, true);
            Wyplac(dane, prowizja, new Date(2025, 12, 1), new Date(2026, 2, 1), 1200);

            var (skladnik, _) = Licz(new JakUrlopWyp(dane.Pracownik), Urlop(dane, DniUrlopu));

            Assert.Equal(ZasadniczeNaGodzine + 1800.0 / 520 + 3600.0 / 520, skladnik.Podstawa1.Value, 6);
        }

        [Fact]
        public void StrefyWPOWPNDOONGPNDWKorygujaCzasPrzepracowany()
        {
            var dane = DaneZZasadniczym(new Date(2025, 12, 1), new Date(2026, 3, 1));
            var premia = Premia(dane, false);
            Wyplac(dane, premia, new Date(2025, 12, 1), new Date(2026, 2, 1), 600);
            Wyplac(dane, premia, new Date(2026, 3, 1), new Date(2026, 3, 1), 900);
            // -1:00 + 2:00 + 4:00 - 0:30 + 0:15 = 4:45, on a day of February and one of March.
            StrefyDodatkowe(dane, new Date(2026, 2, 4));
            StrefyDodatkowe(dane, new Date(2026, 3, 10));
            var urlop = Urlop(dane, DniUrlopu);

            Assert.Equal(ZasadniczeNaGodzine + 1800.0 / 524.75, Licz(new JakUrlopWyp(dane.Pracownik), urlop).Item1.Podstawa1.Value, 6);
            Assert.Equal(ZasadniczeNaGodzine + 900.0 / 164.75, Licz(new JakUrlopOkol(dane.Pracownik), urlop).Item1.Podstawa1.Value, 6);
        }

        [Fact]
        public void UrlopBezMiesiecyDoSredniejLiczySieJakOkolicznosciowy()
        {
            // Hired on Monday 2 March: the leave's base comes from the employment of its days.
            var marzec = new Date(2026, 3, 1);
            var dane = DaneZZasadniczym(marzec, marzec, new Date(2026, 3, 2));
            Wyplac(dane, Premia(dane, false), marzec, marzec, 900);

            var (skladnik, wartosc) = Licz(new JakUrlopWyp(dane.Pracownik), Urlop(dane, DniUrlopu));

            Assert.Equal(ZasadniczeNaGodzine + 900.0 / 160, skladnik.Podstawa1.Value, 6);
            Assert.Equal(new Time(16, 0), skladnik.Czas);
            Assert.Equal(2, skladnik.Dni);
            Assert.Equal(544.55m, wartosc.Value);
        }

        [Fact]
        public void DoMarca2021LiczyGospodarzOdMarcaNaliczanieExt()
        {
            var dane = DaneZZasadniczym(new Date(2020, 11, 1), new Date(2021, 3, 1));
            Wyplac(dane, Premia(dane, false), new Date(2020, 11, 1), new Date(2021, 3, 1), 600);
            var luty = Urlop(dane, new FromTo(new Date(2021, 2, 25), new Date(2021, 2, 26)));
            var marzec = Urlop(dane, new FromTo(new Date(2021, 3, 1), new Date(2021, 3, 2)));

            // The add-on's: the premium of December to February over 184 + 168 + 144 h; for occasional
            // leave before 2024, March's premium over its 21 days worked, as it is not more by the hour.
            Assert.Equal(5000.0 / 184 + 1800.0 / 496, Licz(new JakUrlopWyp(dane.Pracownik), marzec).Item1.Podstawa1.Value, 6);
            var okolicznosciowy = Licz(new JakUrlopOkol(dane.Pracownik), marzec).Item1;
            Assert.Equal(5000.0 / 184, okolicznosciowy.Podstawa1.Value, 6);
            Assert.Equal(600.0 / 21, okolicznosciowy.Podstawa2.Value, 6);
            // The host's own: the grade over February's code norm of 160 h, without the premium.
            Assert.Equal(5000.0 / 160, Licz(new JakUrlopWyp(dane.Pracownik), luty).Item1.Podstawa1.Value, 6);
            Assert.Equal(5000.0 / 160, Licz(new JakUrlopOkol(dane.Pracownik), luty).Item1.Podstawa1.Value, 6);
        }

        /// <summary>The salary's hourly rate over the 16 h and 2 days of the leave, and its value.</summary>
        private static void MaStawkeZasadniczegoZaDwaDni((WypSkladnik skladnik, Currency wartosc) wynik)
        {
            Assert.Equal(ZasadniczeNaGodzine, wynik.skladnik.Podstawa1.Value, 6);
            Assert.Equal(0.0, wynik.skladnik.Podstawa2.Value);
            Assert.Equal(new Time(16, 0), wynik.skladnik.Czas);
            Assert.Equal(2, wynik.skladnik.Dni);
            Assert.Equal(454.55m, wynik.wartosc.Value);
        }

        /// <summary>The host's data: the salary counted at nominal value, paid for each month from od to do.</summary>
        private static Dane DaneZZasadniczym(Date od, Date @do, Date? zatrudniony = null)
        {
            var dane = new Dane(5000, zatrudniony);
            dane.Zasadnicze.Algorytm.Priorytet = 10;
            dane.Zasadnicze.Nieobecnosci.Urlop.Typ = TypPodstawyUrlopu.Stala;
            Wyplac(dane, dane.Zasadnicze, od, @do, 5000);
            return dane;
        }

        /// <summary>Elements of the definition with the value for each month from od to do.</summary>
        private static void Wyplac(Dane dane, DefinicjaElementu definicja, Date od, Date @do, decimal wartosc)
        {
            for (var miesiac = new YearMonth(od); miesiac.FirstDay <= @do; miesiac = miesiac.AddMonths(1))
                dane.Element(definicja, (FromTo)miesiac).Wartosc = wartosc;
        }

        /// <summary>A premium computed before the salary, counted into leave bases at the value paid.</summary>
        private static DefinicjaElementu Premia(Dane dane, bool wahania)
        {
            var definicja = dane.Definicja(wahania ? 5 : 4, wahania ? "Prowizja" : "Premia");
            definicja.Algorytm.Priorytet = 5;
            definicja.Nieobecnosci.Urlop.Typ = TypPodstawyUrlopu.KwotaWyplaconaZNieobec;
            definicja.Nieobecnosci.WahaniaWysokosci = wahania;
            return definicja;
        }

        /// <summary>A working day of 8 h with the zones that do not count into work time: WP, OWP, NDO, ONG, PNDW.</summary>
        private static void StrefyDodatkowe(Dane dane, Date dzien)
        {
            dane.Praca(dzien, ("P", 8, 480));
            foreach (var (kod, minuty) in new[] { ("WP", 60), ("OWP", 120), ("NDO", 240), ("ONG", 30), ("PNDW", 15) })
                dane.Pracownik.DniPracy[dzien].Dodaj(new StrefaPracy(new DefinicjaStrefy(kod, kod, false), new Time(16, 0), new Time(0, minuty)));
        }

        /// <summary>A whole-day leave that reduces pay by the grade, and its element for the month, computed after the salary.</summary>
        private static WypElementNieobecność Urlop(Dane dane, FromTo okres)
        {
            var definicja = dane.Place.DefElementow["Urlop"] ?? dane.Definicja(3, "Urlop");
            definicja.Algorytm.Priorytet = 20;
            var nieobecnosc = new Nieobecnosc(dane.Pracownik, new DefinicjaNieobecnosci("Urlop") { Pomniejszenie = RodzajPomniejszenia.WgZaszeregowania }, okres, Time.Empty);
            dane.Pracownik.Nieobecnosci.Add(nieobecnosc);
            var element = new WypElementNieobecność(definicja, nieobecnosc, (FromTo)new YearMonth(okres.From));
            dane.Place.WypElementy.Add(element);
            return element;
        }

        /// <summary>As the host calls it: a component over the absence's days within the element.</summary>
        private static (WypSkladnik, Currency) Licz(AlgorytmBase algorytm, WypElementNieobecność element)
        {
            var skladnik = new WypSkladnik(element.Nieobecność.Okres * element.Okres);
            element.Dodaj(skladnik);
            algorytm.Podstawa(element, skladnik);
            return (skladnik, algorytm.Wartosc(element, skladnik));
        }
    }
}
