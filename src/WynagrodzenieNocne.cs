/*
 * Fills the night-work payroll component with a base equal to the code-norm hourly rate plus the
 * allowance rate, the night hours and a fixed percentage. The saved settlement type decides
 * whether the rates use the element's period or the payroll list's period.
 */
using Soneta.Place;
using System;

namespace dorbenor.timetracking.place
{
    public class WynagrodzenieNocne
    {
        public static void WyliczWynagrodzenieNocne(ref WypSkladnik skladnik, WypElement element)
        {
            TimeTrackinPlaceConfig placeConfig = new TimeTrackinPlaceConfig(skladnik.Session);


            if (placeConfig.NadgodzinyRodzajRozliczen == Enum.RodzajRozliczen.WgDaty)
            {
                skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
                skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.Okres);
                skladnik.Czas = NadgodzinyOkres.NocneWylicz.Nocne(element.Okres, element.Pracownik);
                skladnik.Procent = new Soneta.Types.Percent(9, 30);
            }
            else
            {
                skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element, element.OkresListy);
                skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.OkresListy);
                // Night hours use the element's period in both branches; only the rates switch to
                // the list period.
                skladnik.Czas = NadgodzinyOkres.NocneWylicz.Nocne(element.Okres, element.Pracownik);
                skladnik.Procent = new Soneta.Types.Percent(9, 30);
            }

        }
    }
}
