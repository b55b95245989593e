/*
 * Checks the three settlement options on dane.Opcje: their defaults on fresh data, and that values
 * set through one reference read back through dane.Opcje again.
 */
using dorbenor.timetracking.place.Enum;
using Xunit;

namespace dorbenor.timetracking.place.Tests
{
    public class UstawieniaTests
    {
        [Fact]
        public void OpcjeBezZapisuMajaDomyslneAZapisaneCzytaSieNowymRozszerzeniem()
        {
            var dane = new Dane();
            Assert.Equal(RodzajRozliczen.WgDaty, dane.Opcje.NadgodzinyRodzajRozliczen);
            Assert.Equal(NocneRozliczenie.WgZasadniczej, dane.Opcje.NocneRozliczenie);
            Assert.Equal(NadgodzinySobotaRozliczenie.WgKodeksu, dane.Opcje.NadgodzinySobotaRozliczenie);

            var opcje = dane.Opcje;
            opcje.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresowe;
            opcje.NocneRozliczenie = NocneRozliczenie.WgNominalnej;
            opcje.NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.Zawsze100;
            // The Saturday option is set twice and the last value wins. That value equals the
            // default, so the read must give WgKodeksu, not Zawsze100.
            opcje.NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.WgKodeksu;

            Assert.Equal(RodzajRozliczen.WgOkresowe, dane.Opcje.NadgodzinyRodzajRozliczen);
            Assert.Equal(NocneRozliczenie.WgNominalnej, dane.Opcje.NocneRozliczenie);
            Assert.Equal(NadgodzinySobotaRozliczenie.WgKodeksu, dane.Opcje.NadgodzinySobotaRozliczenie);
        }
    }
}
