/*
 * Fills overtime payroll components in place through ref parameters: a base rate (Podstawa1), a
 * Procent and an hours figure (Czas). The 50 and 100 variants read NadgodzinyRodzajRozliczen from
 * the session's config. With WgDaty they price the component's own period and assign the N50 or
 * N100 total. Otherwise they take the base from the payroll list period and add up the overtime of
 * every month in the year of the element's start date. The deviation-based variants skip the
 * config and both use the element's period.
 */
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Place;
using Soneta.Types;
using dorbenor.timetracking.place;
using dorbenor.timetracking.place.Nadgodziny;
using dorbenor.timetracking.Extensions;

namespace dorbenor.timetracking.place
{
    public static class WynagrodzienieNadgodziny
    {
        public static void WyliczWynagrodzenie50(ref WypSkladnik skladnik, WypElement element)
        {

            // The config is built from the component's Session, so the mode is read again on every
            // call.
            if(new TimeTrackinPlaceConfig(skladnik.Session).NadgodzinyRodzajRozliczen == Enum.RodzajRozliczen.WgDaty)
            {
            //fix wypłaty PLACE
            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, skladnik.Okres);
            skladnik.Procent = new Percent(1, 2);


            // This takes the Nadgodziny namespace's calculator for the component alone and
            // overwrites Czas with its N50 figure.
            NadgodzinyOkres.ZestawienieNadgodzin nadgodzinaDoba = dorbenor.timetracking.place.Nadgodziny.NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik);
            skladnik.Czas = nadgodzinaDoba.N50;

            }
            else
            {
                // The base is taken over OkresListy, the payroll list period, rather than the
                // element's own Okres.
                skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element, element.OkresListy);
                skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.OkresListy);
                skladnik.Procent = new Percent(1, 2);

                // Example: an element starting in March of some year gives the range from 1
                // January to 31 December of that year, which BreakByMonth splits into twelve
                // monthly periods.
                FromTo okresy = new FromTo(element.Okres.From.FirstDayYear(), element.Okres.From.LastDayYear());

                foreach (FromTo okres in okresy.ToPeriods().BreakByMonth())
                {
                    dorbenor.timetracking.place.NadgodzinyOkres.ZestawienieNadgodzin nadgodzinaOkres = dorbenor.timetracking.place.NadgodzinyOkres.NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik, okres);
                    // Czas is increased by each month's N50, so the result is the sum over every
                    // month of the year.
                    skladnik.Czas += nadgodzinaOkres.N50;
                }

            }

            

        }

        public static void WyliczWynagrodzenie100(ref WypSkladnik skladnik, WypElement element)
        {

            if(new TimeTrackinPlaceConfig(skladnik.Session).NadgodzinyRodzajRozliczen == Enum.RodzajRozliczen.WgDaty)
            {

            //fix wypłaty PLACE
            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, skladnik.Okres);
            // A Procent of 1 goes with the N100 hours, where the 50 variant uses one half with
            // N50.
            skladnik.Procent = new Percent(1);
            
            NadgodzinyOkres.ZestawienieNadgodzin nadgodzinaDoba = dorbenor.timetracking.place.Nadgodziny.NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik);
            skladnik.Czas = nadgodzinaDoba.N100;

            }
            else
            {
                skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element, element.OkresListy);
                skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.OkresListy);
                skladnik.Procent = new Percent(1);

                FromTo okresy = new FromTo(element.Okres.From.FirstDayYear(), element.Okres.From.LastDayYear());

                foreach (FromTo okres in okresy.ToPeriods().BreakByMonth())
                {
                    dorbenor.timetracking.place.NadgodzinyOkres.ZestawienieNadgodzin nadgodzinaOkres = dorbenor.timetracking.place.NadgodzinyOkres.NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik, okres);
                    // The monthly N100 figures are summed into Czas across the whole year.
                    skladnik.Czas += nadgodzinaOkres.N100;
                }

            }

        }
        /// <summary>
        /// No Procent is set here, so the component keeps whatever Procent it already had. Czas
        /// comes from deviations over the element's period.
        /// </summary>
        public static void WyliczWynagrodzenieOdchylki(ref WypSkladnik skladnik, WypElement element)
        {
            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.Okres);
            skladnik.Czas = Tools.OdchyłkiDoNadgodzin(element.Okres, element.Pracownik);
		}
        public static void WyliczWynagrodzenieNadgodzinyBezDoplaty(ref WypSkladnik skladnik, WypElement element)
        {

            /*
              Prosta implementacja wypłacenia nadgodzin - nie uwzględniamy tu przekroczenia limitu roku,
              konieczności uprawnienia, czy pooli niewykorzystanych - zakładamy, że ktoś ma uprawnienia
              do wypłacania nadgodzin, dostęp do składnika wynagrodzeniowego, w którym nie ma ograniczenia roku itp.
            */

            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.Okres);
            skladnik.Procent = new Percent(1);
            // The hours come from the no-surcharge deviation count rather than from the N50 or
            // N100 totals, and are paid at Procent 1.
            skladnik.Czas = Tools.OdchyłkiDoNadgodzinBezDoplaty(element.Okres, element.Pracownik);
        }
    }
 }
