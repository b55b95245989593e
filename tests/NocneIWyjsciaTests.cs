/*
 * Tests the night-work component of WynagrodzenieNocne and the private-exit deduction of
 * WyjsciaPrywatne. Both are computed from zones put on days of March 2026 through Dane.Praca, with
 * tuples read as zone code, start hour and minutes. Each call builds a fresh element and
 * component, so settings changed between asserts apply to the next calculation.
 */
using dorbenor.timetracking.place.Enum;
using Soneta.Place;
using Soneta.Types;
using Xunit;

namespace dorbenor.timetracking.place.Tests
{
    public class NocneIWyjsciaTests
    {
        private static WypSkladnik Nocne(Dane dane)
        {
            // The night component is computed on an element of the Nadgodziny definition for
            // Dane.Marzec.
            var element = dane.Element(dane.Nadgodziny, Dane.Marzec);
            var skladnik = dane.Skladnik(element);
            WynagrodzenieNocne.WyliczWynagrodzenieNocne(ref skladnik, element);
            return skladnik;
        }

        [Fact]
        public void NocneToCzasPracyWOknieNocyWObuRozliczeniach()
        {
            var dane = new Dane();
            dane.Kalendarz.Nocne.Od = new Time(22, 0);
            dane.Kalendarz.Nocne.Do = new Time(6, 0);
            // Work from 20:00 to 24:00 against a 22:00–6:00 window gives 2 night hours, over the
            // same 28.41 base as overtime.
            dane.Praca(new Date(2026, 3, 3), ("P", 20, 240));

            var skladnik = Nocne(dane);
            Assert.Equal(new Time(2, 0), skladnik.Czas);
            Assert.Equal(new Percent(9, 30), skladnik.Procent);
            Assert.Equal(28.41, skladnik.Podstawa1.Value, 2);

            dane.Opcje.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresowe;
            Assert.Equal(new Time(2, 0), Nocne(dane).Czas);
        }

        [Fact]
        public void OknoNocyPrzechodziPrzezPolnocIMaLimitDobowy()
        {
            var dane = new Dane();
            // 23:00–3:00 and 2:00–5:00 give 4 + 3 = 7 night hours, crossing midnight, with the
            // window Dane leaves. A 3-hour daily limit cuts the first day to 3, so the total
            // becomes 3 + 3 = 6.
            dane.Praca(new Date(2026, 3, 3), ("P", 23, 240));
            dane.Praca(new Date(2026, 3, 5), ("P", 2, 180));
            Assert.Equal(new Time(7, 0), Nocne(dane).Czas);

            dane.Kalendarz.Nocne.Limit = new Time(3, 0);
            Assert.Equal(new Time(6, 0), Nocne(dane).Czas);
        }

        [Fact]
        public void PotracenieZaWyjsciaPrywatneToCzasStrefZWP()
        {
            var dane = new Dane();
            // ZWP zones of 90 and 30 minutes on two days give the 2 hours deducted, at the 28.41
            // hourly base.
            dane.Praca(new Date(2026, 3, 3), ("P", 8, 390), ("ZWP", 12, 90));
            dane.Praca(new Date(2026, 3, 4), ("P", 8, 450), ("ZWP", 10, 30));
            var element = new WypElementDodatekAutomatyczny(dane.Nadgodziny, dane.Pracownik, Dane.Marzec);
            var skladnik = dane.Skladnik(element);

            WyjsciaPrywatne.PotracenieWyjsciePrywatne(ref skladnik, element);

            Assert.Equal(new Time(2, 0), skladnik.Czas);
            Assert.Equal(28.41, skladnik.Podstawa1.Value, 2);
        }

        [Fact]
        public void BezDefinicjiStrefyZWPSkladnikZostajeBezZmian()
        {
            // Only P exists as a zone definition, so the deduction leaves both the preset hour and
            // the zero base as they were.
            var dane = new Dane(kodyStref: "P");
            dane.Praca(new Date(2026, 3, 3), ("P", 8, 480));
            var element = new WypElementDodatekAutomatyczny(dane.Nadgodziny, dane.Pracownik, Dane.Marzec);
            var skladnik = dane.Skladnik(element);
            skladnik.Czas = new Time(1, 0);

            WyjsciaPrywatne.PotracenieWyjsciePrywatne(ref skladnik, element);

            Assert.Equal(new Time(1, 0), skladnik.Czas);
            Assert.Equal(DoubleCy.Zero, skladnik.Podstawa1);
        }
    }
}
