/*
 * Fills a payroll component for private exits. It adds up the ZWP zone time in the employee's work
 * days within the component's period and sets the code-norm hourly rate from Tools as the base. If
 * no ZWP definition exists, the component is left unchanged.
 */
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using System.Linq;

namespace dorbenor.timetracking.place
{
    public static class WyjsciaPrywatne
    {
        public static void PotracenieWyjsciePrywatne(ref WypSkladnik skladnik, WypElementDodatekAutomatyczny element)
        {
            KalendModule kalendModule = KalendModule.GetInstance(element.Session);
            DefinicjaStrefy defStrefyWyjsciePrywatne = kalendModule.DefinicjeStref.WgKodu["ZWP"].FirstOrDefault();
            if (defStrefyWyjsciePrywatne == null) return;
            // Only days with at least one ZWP zone are kept, and their ZWP zones are summed below.
            var dniZWyjsciami = element.Pracownik.DniPracy[skladnik.Okres]
                .Where(x => x.Strefy.Count(y => y.Definicja == defStrefyWyjsciePrywatne) > 0);
            Time czasWyjsc = Time.Zero;

            foreach (var dzien in dniZWyjsciami)
            {
                foreach (var item in dzien.Strefy)
                {
                    if (item.Definicja == defStrefyWyjsciePrywatne)
                        czasWyjsc += item.Czas;
                }
            }
            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Czas = czasWyjsc;
        }
    }
}
