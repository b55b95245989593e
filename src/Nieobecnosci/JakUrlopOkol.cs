/*
 * Computes an absence payroll component. Podstawa picks one of two base-calculation classes by
 * comparing the element's period with the fixed date in wdrozenie, and the class chosen fills the
 * bases on Składnik. Wartosc then turns those bases into an amount.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Kadry;
using Soneta.Place;

namespace dorbenor.timetracking.place.Nieobecnosci
{
	public class JakUrlopOkol : AlgorytmBase
    {
        // constructors
        public JakUrlopOkol(Pracownik pracownik)
            : base(pracownik)
        {
        }
		
		public override void Podstawa(WypElement Element, WypSkladnik Składnik)
        {
            var wdrozenie = new Soneta.Types.Date(2021, 3, 1);
            // The newer Ext calculation applies when the period contains the date or starts on or
            // after it, so a period that straddles the date also uses Ext; only periods that end
            // before it use the older class.
            if (Element.Okres.Contains(wdrozenie)
                || Element.Okres.From >= wdrozenie)
            {
                new NaliczanieOkolicznosciowyExt(Element, Składnik).NaliczPodstawy();
            }
            else
            {
                new NaliczanieOkolicznosciowy(Element, Składnik).NaliczPodstawy();
            }
        }

        public override Soneta.Types.Currency Wartosc(WypElement Element, WypSkladnik Składnik)
        {
            // Podstawa1 is multiplied by Czas and Podstawa2 by Dni. Each product is cast to
            // Currency on its own before the two are added.
            return (Soneta.Types.Currency)(Składnik.Podstawa1 * Składnik.Czas) +
                    (Soneta.Types.Currency)(Składnik.Podstawa2 * Składnik.Dni);
        }
    }
}
