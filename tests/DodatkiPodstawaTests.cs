/*
 * Tests the DodatekPodstawa table, whose rows tie an element definition to a second definition
 * that is counted into its hourly base. Each test builds fresh data with Dane and adds rows
 * through Dodaj. It then checks one of three things: the view listing rows for one definition, the
 * validation on save, or the overtime base that WynagrodzienieNadgodziny computes once a row
 * exists.
 */
using System.Linq;
using dorbenor.timetracking.place.Extender;
using dorbenor.timetracking.place.Model;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Place;
using Soneta.Types;
using Xunit;

namespace dorbenor.timetracking.place.Tests
{
    public class DodatkiPodstawaTests
    {
        /// <summary>
        /// ElementWliczany is set only for a non-null argument. Save runs right after AddRow, so a
        /// row rejected on save throws out of Dodaj itself.
        /// </summary>
        private static DodatekPodstawa Dodaj(Dane dane, DefinicjaElementu definicja, DefinicjaElementu wliczany)
        {
            var wiersz = new DodatekPodstawa(definicja);
            if (wliczany != null)
                wiersz.ElementWliczany = wliczany;
            TimeTrackingPlaceModule.GetInstance(dane.Sesja).DodatkiPodstawa.AddRow(wiersz);
            dane.Sesja.Save();
            return wiersz;
        }

        /// <summary>
        /// There are two rows, one for Nadgodziny and one for Zasadnicze, but the view built for
        /// Nadgodziny must list only the first. The choice list is expected to offer premia, whose
        /// source kind is NieobecnośćKlęsk, and not stazowy.
        /// </summary>
        [Fact]
        public void WierszeListujaSieDlaDefinicjiAWyborPokazujeElementyNieobecnosci()
        {
            var dane = new Dane();
            var premia = dane.Definicja(10, "Premia");
            premia.RodzajZrodla = RodzajŹródłaWypłaty.NieobecnośćKlęsk;
            var stazowy = dane.Definicja(11, "Dodatek stażowy");
            var wiersz = Dodaj(dane, dane.Nadgodziny, premia);
            Dodaj(dane, dane.Zasadnicze, stazowy);

            var widok = new DefinicjaElementuTimeTracking { Session = dane.Sesja, DefinicjaElementu = dane.Nadgodziny }.DodatkiPodstawaView().GetView();

            Assert.Equal(new[] { wiersz }, widok.Cast<DodatekPodstawa>());
            Assert.Equal(new[] { premia }, ((View)wiersz.GetListElementWliczany()).Cast<DefinicjaElementu>());
        }

        [Fact]
        public void WierszBezElementuWliczanegoJestOdrzucanyPrzyZapisie()
        {
            var dane = new Dane();
            var wiersz = Dodaj(dane, dane.Nadgodziny, dane.Zasadnicze);

            // The second Nadgodziny row has no ElementWliczany, so saving it throws a RowException
            // naming that field. The table afterwards still holds only the first row.
            var blad = Assert.Throws<RowException>(() => Dodaj(dane, dane.Nadgodziny, null));

            Assert.Contains("ElementWliczany", blad.Message);
            Assert.Equal(new[] { wiersz }, TimeTrackingPlaceModule.GetInstance(dane.Sesja).DodatkiPodstawa.WgElementWyplaty[dane.Nadgodziny]);
        }

        [Fact]
        public void DodatekWliczanyPodnosiPodstaweGodzinowa()
        {
            var dane = new Dane();
            var premia = dane.Definicja(10, "Premia");
            // premia pays 352 for all of 2026, but it changes nothing until a DodatekPodstawa row
            // names it.
            var dodatek = new Dodatek();
            dodatek.Dodaj(premia, new Currency(352), new FromTo(new Date(2026, 1, 1), new Date(2026, 12, 31)));
            dane.Pracownik.Dodatki.Add(dodatek);
            var element = dane.Element(dane.Nadgodziny, Dane.Marzec);
            var skladnik = dane.Skladnik(element);
            WynagrodzienieNadgodziny.WyliczWynagrodzenie50(ref skladnik, element);
            // With no row yet, the base is 5000 over March's 176 hours, about 28.41.
            Assert.Equal(5000 / 176.0, skladnik.Podstawa1.Value, 6);

            // With premia counted in, recomputing the same component gives 5000 + 352 = 5352 over
            // the same 176 hours.
            Dodaj(dane, dane.Nadgodziny, premia);
            WynagrodzienieNadgodziny.WyliczWynagrodzenie50(ref skladnik, element);

            Assert.Equal(5352 / 176.0, skladnik.Podstawa1.Value, 6);

            // Settled by period: the addition goes over the list month's norm, as the rate does.
            dane.Opcje.NadgodzinyRodzajRozliczen = Enum.RodzajRozliczen.WgOkresowe;
            element.OkresListy = new FromTo(new Date(2026, 5, 1), new Date(2026, 5, 31));
            WynagrodzienieNadgodziny.WyliczWynagrodzenie50(ref skladnik, element);
            Assert.Equal(5352 / 168.0, skladnik.Podstawa1.Value, 6);
        }
    }
}
