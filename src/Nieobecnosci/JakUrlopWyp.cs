/*
 * Computes an absence payroll component. Podstawa chooses between two base-calculation classes by
 * comparing the element's period with the fixed date in wdrozenie, and the chosen class fills the
 * bases on Składnik. Wartosc combines those bases with the time and day counts into the amount.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Kadry;
using Soneta.Place;

namespace dorbenor.timetracking.place.Nieobecnosci
{
	public class JakUrlopWyp : AlgorytmBase
    {
        // constructors
        public JakUrlopWyp(Pracownik pracownik)
            : base(pracownik)
        {
        }
		
		public override void Podstawa(WypElement Element, WypSkladnik Składnik)
        {
            var wdrozenie = new Soneta.Types.Date(2021, 3, 1);
            // The condition is true when the period contains the date or starts on or after it. A
            // period that straddles the date therefore goes to the Ext class, and only periods
            // ending before it use NaliczanieWypoczynkowy.
            if (Element.Okres.Contains(wdrozenie) 
                || Element.Okres.From >= wdrozenie)
            {
                new NaliczanieWypoczynkowyExt(Element, Składnik).NaliczPodstawy();
            }
            else
            {
                new NaliczanieWypoczynkowy(Element, Składnik).NaliczPodstawy();
            }
        }

        public override Soneta.Types.Currency Wartosc(WypElement Element, WypSkladnik Składnik)
        {
            // The time-based part (Podstawa1 by Czas) and the day-based part (Podstawa2 by Dni)
            // are each converted to Currency before they are summed.
            return (Soneta.Types.Currency)(Składnik.Podstawa1 * Składnik.Czas) +
                    (Soneta.Types.Currency)(Składnik.Podstawa2 * Składnik.Dni);
        }
    }
}
