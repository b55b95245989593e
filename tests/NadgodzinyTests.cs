/*
 * Tests the overtime components computed by WynagrodzienieNadgodziny. Each test puts work zones on
 * days of 2026 through Dane.Praca, runs one of the four calculations on a Nadgodziny element, and
 * checks the hours, percent and hourly base written into the component. Settings on dane.Opcje and
 * the calendar are switched between calls on the same data. These include the settlement kind, the
 * Saturday rule, the night window, the norm algorithms, the settlement period and a calendar
 * feature, and later asserts see the earlier changes. Going by the expected values, a Praca tuple
 * reads as zone code, start hour and minutes: ("P", 8, 600) is ten hours from 8:00 and gives 2
 * overtime hours.
 */
using dorbenor.timetracking.place.Enum;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using Xunit;

namespace dorbenor.timetracking.place.Tests
{
    public class NadgodzinyTests
    {
        /// <summary>
        /// 1 March 2026 falls on a Sunday, so the 2nd is a Monday and the 7th a Saturday.
        /// </summary>
        private static readonly Date Poniedzialek = new Date(2026, 3, 2);
        private static readonly Date Sobota = new Date(2026, 3, 7);

        /// <summary>
        /// A fresh element and component are built on each call, for Dane.Marzec unless okres is
        /// given. A job string outside the four cases leaves the component as Dane.Skladnik made
        /// it.
        /// </summary>
        private static WypSkladnik Wylicz(Dane dane, string job, FromTo? okres = null)
        {
            var element = dane.Element(dane.Nadgodziny, okres ?? Dane.Marzec);
            var skladnik = dane.Skladnik(element);
            switch (job)
            {
                case "50": WynagrodzienieNadgodziny.WyliczWynagrodzenie50(ref skladnik, element); break;
                case "100": WynagrodzienieNadgodziny.WyliczWynagrodzenie100(ref skladnik, element); break;
                case "odchylki": WynagrodzienieNadgodziny.WyliczWynagrodzenieOdchylki(ref skladnik, element); break;
                case "bezDoplaty": WynagrodzienieNadgodziny.WyliczWynagrodzenieNadgodzinyBezDoplaty(ref skladnik, element); break;
            }
            return skladnik;
        }

        [Fact]
        public void Nadgodziny50ZaDzienPonadNormeWgDaty()
        {
            var dane = new Dane();
            dane.Praca(Poniedzialek, ("P", 8, 600));

            var skladnik = Wylicz(dane, "50");

            // Ten hours less the eight-hour day gives 2 hours at 50 percent. The base of 28.41
            // matches 5000 / 176 rounded to two places.
            Assert.Equal(new Time(2, 0), skladnik.Czas);
            Assert.Equal(new Percent(1, 2), skladnik.Procent);
            Assert.Equal(28.41, skladnik.Podstawa1.Value, 2);
        }

        [Fact]
        public void StrefaPNSPomniejszaNadgodzinyDniaWObuRozliczeniach()
        {
            var dane = new Dane();
            // The extra PNS hour from 18:00 leaves the result at the P zone's 2 hours, both by
            // date and by period.
            dane.Praca(Poniedzialek, ("P", 8, 600), ("PNS", 18, 60));
            Assert.Equal(new Time(2, 0), Wylicz(dane, "50").Czas);

            dane.Opcje.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresowe;
            Assert.Equal(new Time(2, 0), Wylicz(dane, "50").Czas);
        }

        [Fact]
        public void NocneNadgodziny50PrzechodzaNa100WgPoczatkuStrefyNP()
        {
            var dane = new Dane();
            dane.Kalend.Config.Nadgodziny.Nocne100 = true;
            dane.Kalendarz.Nocne.Od = new Time(22, 0);
            dane.Kalendarz.Nocne.Do = new Time(6, 0);
            // NP from 20:00 to 23:00 falls after a full day. With night starting at 22:00 and
            // Nocne100 on, 20:00–22:00 stays at 50 percent and 22:00–23:00 counts at 100.
            dane.Praca(Poniedzialek, ("P", 8, 480), ("NP", 20, 180));

            Assert.Equal(new Time(2, 0), Wylicz(dane, "50").Czas);
            Assert.Equal(new Time(1, 0), Wylicz(dane, "100").Czas);
        }

        [Fact]
        public void Nadgodziny50WgOkresowychSumujaRokMiesiacamiAPodstawaJestZOkresuListy()
        {
            var dane = new Dane();
            dane.Opcje.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresowe;
            // January 5 gives 2 hours and March 2 gives 1 more. Settled by period, both count for
            // 3 hours, while the base uses the May list period: 5000 / 168.
            dane.Praca(new Date(2026, 1, 5), ("P", 8, 600));
            dane.Praca(Poniedzialek, ("P", 8, 540));
            var element = dane.Element(dane.Nadgodziny, Dane.Marzec);
            element.OkresListy = new FromTo(new Date(2026, 5, 1), new Date(2026, 5, 31));
            var skladnik = dane.Skladnik(element);

            WynagrodzienieNadgodziny.WyliczWynagrodzenie50(ref skladnik, element);

            Assert.Equal(new Time(3, 0), skladnik.Czas);
            Assert.Equal(5000 / 168.0, skladnik.Podstawa1.Value, 6);
        }

        [Fact]
        public void Nadgodziny100WSoboteWgKodeksuIZawsze100()
        {
            var dane = new Dane();
            // On Saturday, NP runs 8:00–14:00 and NOD 14:00–18:00. Under the code rule, NOD's 4
            // hours count at 100 percent and 2 hours count at 50. Under Zawsze100, all 6 hours
            // count at 100.
            dane.Praca(Sobota, ("NP", 8, 360), ("NOD", 14, 240));

            Assert.Equal(new Time(4, 0), Wylicz(dane, "100").Czas);
            Assert.Equal(new Percent(1), Wylicz(dane, "100").Procent);
            Assert.Equal(new Time(2, 0), Wylicz(dane, "50").Czas);

            dane.Opcje.NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.Zawsze100;
            Assert.Equal(new Time(6, 0), Wylicz(dane, "100").Czas);
        }

        [Fact]
        public void KalkulatorOkresowyCzytaWDzienWolnyStrefyNP_()
        {
            var dane = new Dane();
            dane.Opcje.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresowe;
            dane.Opcje.NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.Zawsze100;
            // Settled by period, NP on a Saturday gives no hours at 100 percent. Only the NP_
            // zone, 90 minutes from 14:00, is counted.
            dane.Praca(Sobota, ("NP", 8, 360));
            Assert.Equal(Time.Zero, Wylicz(dane, "100").Czas);

            dane.Praca(Sobota, ("NP_", 14, 90));
            Assert.Equal(new Time(1, 30), Wylicz(dane, "100").Czas);
        }

        [Fact]
        public void BilansowanieObcinaDoboweDoNadwyzkiOkresu()
        {
            var dane = new Dane();
            // With the weekly algorithm Planowa, Tuesday's 7 hours fall one short of the norm.
            // That shortfall trims Monday's 2 daily overtime hours to the period's surplus: 2 − 1
            // = 1.
            dane.Kalendarz.Nadgodziny.AlgorytmTygodniowa = AlgorytmNorma.Planowa;
            dane.Praca(Poniedzialek, ("P", 8, 600));
            Assert.Equal(new Time(2, 0), Wylicz(dane, "50").Czas);

            dane.Praca(Poniedzialek + 1, ("P", 8, 420));
            Assert.Equal(new Time(1, 0), Wylicz(dane, "50").Czas);
        }

        [Fact]
        public void NadwyzkaOkresuRozliczeniowegoLiczySieWMiesiacuKtoryGoZamyka()
        {
            var dane = new Dane();
            var nadgodziny = dane.Kalendarz.Nadgodziny;
            // This sets a quarterly period from 1 January with no daily algorithm. January's 2
            // extra hours then appear only in the March run, the month that closes the quarter,
            // and February's run gets zero.
            nadgodziny.AlgorytmDobowa = AlgorytmNorma.Brak;
            nadgodziny.AlgorytmTygodniowa = AlgorytmNorma.Planowa;
            nadgodziny.DoboweMiesiecznie = true;
            nadgodziny.Okres = 3;
            nadgodziny.OdDnia = new Date(2026, 1, 1);
            dane.Praca(new Date(2026, 1, 5), ("P", 8, 600));

            Assert.Equal(Time.Zero, Wylicz(dane, "50", new FromTo(new Date(2026, 2, 1), new Date(2026, 2, 28))).Czas);
            Assert.Equal(new Time(2, 0), Wylicz(dane, "50").Czas);

            // A shortfall in February evens out January's surplus within the quarter.
            dane.Praca(new Date(2026, 2, 2), ("P", 8, 360));
            // Settled by period, the +2 hours from the 10-hour January day and the −2 from the
            // 6-hour February day sum to zero.
            dane.Opcje.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresowe;
            Assert.Equal(Time.Zero, Wylicz(dane, "50").Czas);
        }

        [Fact]
        public void OdchylkiLiczaPlanDniBezZapisu()
        {
            var dane = new Dane();
            dane.Praca(Poniedzialek, ("P", 8, 600));

            // The deviation calculation gives the same 2 hours for the 10-hour Monday.
            Assert.Equal(new Time(2, 0), Wylicz(dane, "odchylki").Czas);
        }

        [Fact]
        public void NadgodzinyBezDoplatyTylkoWKalendarzuZCecha()
        {
            var dane = new Dane();
            // NDO from 16:00 to 17:30, after a full day, yields nothing until the calendar has the
            // NadgodzinyBezDoplaty feature. It then counts as 1:30 at 100 percent.
            dane.Praca(Poniedzialek, ("P", 8, 480), ("NDO", 16, 90));
            Assert.Equal(Time.Zero, Wylicz(dane, "bezDoplaty").Czas);

            dane.Kalendarz.Features.Set("NadgodzinyBezDoplaty", true);
            var skladnik = Wylicz(dane, "bezDoplaty");
            Assert.Equal(new Time(1, 30), skladnik.Czas);
            Assert.Equal(new Percent(1), skladnik.Procent);
        }
    }
}
