/*
 * Computes the pay base for an occasional-leave payroll component and, unless it runs log-only,
 * writes that base into the component. NaliczPodstawy limits the employment period to the
 * component's starting month. It takes the working-time norm and the worked time, subtracts
 * downtime and adds a correction from extra work zones (DoliczGodzinyPracyUbs). It then calls
 * LiczPodstawy, which walks the employee's lower-priority pay elements and sums a current hourly
 * rate, an averaged hourly rate and an averaged daily rate. NaliczPodstawy scales the averaged
 * rates by the absence norm and picks how Podstawa1 and Podstawa2 are filled, and every step is
 * traced to Log.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;

using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Tools;
using Soneta.Types;

namespace dorbenor.timetracking.place.Nieobecnosci
{
    public partial class NaliczanieOkolicznosciowyExt : NaliczanieUrlop
    {
        /// <summary>
        /// Public entry point; logOnly is false here, so NaliczPodstawy writes its results into the
        /// component.
        /// </summary>
        public NaliczanieOkolicznosciowyExt(WypElement element, WypSkladnik składnik) : base(element, składnik, false) { }

        /// <summary>
        /// With logOnly set to true, NaliczPodstawy still computes and logs everything but leaves
        /// Składnik unchanged.
        /// </summary>
        internal NaliczanieOkolicznosciowyExt(WypElement element, WypSkladnik składnik, bool logOnly) : base(element, składnik, logOnly) { }

        /// <summary>
        /// Calling this always throws NotSupportedException.
        /// </summary>
        protected override bool GetPrzeliczajElementyWWalucie() => throw new NotSupportedException("Soneta.Place.NaliczanieOkolicznosciowy.GetPrzeliczajElementyWWalucie");
        /// <summary>
        /// The exchange-rate date choice comes from the occasional-leave section of the module
        /// configuration, whatever element or arguments are passed.
        /// </summary>
        protected override bool GetWgDatyKursu(WypElement element, NaliczanieUrlop.WgDatyKursuArgs args) => this.Module.Config.Nieobecności.UrlopOkolicznościowy.WgDatyKursu;
        /// <summary>
        /// Sums per-element rates over okres: czas1 gets the current hourly rate from nominal
        /// values, czas2 the averaged hourly rate and dni the averaged daily rate. norma is used
        /// for valuing elements, and praca is the worked time the averaged amounts are divided by.
        /// Elements whose leave-base type matches no case below add nothing.
        /// </summary>
        protected virtual void LiczPodstawy(FromTo okres, CzasDni norma, CzasDni praca, out double czas1, out double czas2, out double dni)
        {
            czas1 = 0.0;
            czas2 = 0.0;
            dni = 0.0;
            // Only elements whose algorithm priority is below this one count, so elements computed
            // after or alongside the current one are left out.
            int priorytet = Element.Definicja.Algorytm.Priorytet;
            // Sentinel meaning the coefficient has not been computed yet; it is filled at most
            // once per call.
            double wspolczynnik = -1.0;
            bool wgDatyWyplaty = Składnik.Module.Config.Nieobecności.UrlopOkolicznościowy.WgDatyWypłaty;
            object[] objArray = new object[1] { wgDatyWyplaty ? CoreTools.TranslateIgnore("Tak") : (object)CoreTools.TranslateIgnore("Nie") };
            Log.WriteLine("Elementy 'wliczać' wg daty wypłaty: {0}", objArray);
            List<WypElement> list = new List<WypElement>();
            // Elements from the per-employee index within okres, excluding storno settlements,
            // filtered by the priority rule.
            IEnumerable<WypElement> source1 = new SubTable(Module.WypElementy.WgPracownik[Pracownik], okres).Cast<WypElement>().Where<WypElement>((Func<WypElement, bool>)(e => !e.RozliczenieStorna && priorytet > e.Definicja.Algorytm.Priorytet));
            // Without the payment-date option every element is taken from the per-employee index.
            if (!wgDatyWyplaty)
            {
                list.AddRange((IEnumerable<WypElement>)source1);
            }
            else
            {
                // With the payment-date option, periodically settled and coefficient-rule elements
                // come from the per-employee index. Current-value and three-month elements come
                // from the per-date index. The two filters are disjoint, so no element is added
                // twice.
                list.AddRange(source1.Where<WypElement>((Func<WypElement, bool>)(e => WlicznyWgOkresu(e, okres))));
                list.AddRange(new SubTable(Module.WypElementy.WgDaty[Pracownik], okres).Cast<WypElement>().Where<WypElement>((Func<WypElement, bool>)(e => !e.RozliczenieStorna && priorytet > e.Definicja.Algorytm.Priorytet)).Where<WypElement>((Func<WypElement, bool>)(e => WlicznyWgDaty(e, okres))));
            }
            foreach (WypElement wypElement in list)
            {
                bool wliczane = false;
                bool rozliczane = false;
                bool indywidualnie = false;
                bool zero = false;
                // The element-level overload yields the definition whose leave settings decide how
                // the element counts.
                DefinicjaElementu definicja = this.PodstawaUrlopu(wypElement);
                // Classification: periodic settlement sets rozliczane. Current value with a
                // fixed-value coefficient sets zero, otherwise it sets wliczane. Three-month pay
                // sets wliczane. Coefficient rules set wliczane for a monthly rate and
                // indywidualnie for any other rate. Other types set no flag.
                switch (this.PodstawaUrlopu(definicja).Typ)
                {
                    case TypPodstawyUrlopu.ObecnaRozliczanieOkresowe:
                        rozliczane = true;
                        break;
                    case TypPodstawyUrlopu.Obecna:
                        if (definicja.Nieobecnosci.Urlop.WspolczynnikTyp == TypWspolczynnikaUrlopu.StalaWartosc)
                        {
                            zero = true;
                            break;
                        }
                        wliczane = true;
                        break;
                    case TypPodstawyUrlopu.Wynagrodzenia3M:
                        wliczane = true;
                        break;
                    case TypPodstawyUrlopu.ZasadyWspolczynnikaUrlopu:
                        // The rate kind is read from the employee's record as of the element's
                        // period end.
                        if (this.Pracownik[wypElement.Okres.To].Etat.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.Miesięczna)
                        {
                            wliczane = true;
                            break;
                        }
                        indywidualnie = true;
                        break;
                }
                using (Log.IncrementIndent())
                {
                    Log.WriteLine("Element: {0}", (object)wypElement.ToLog());
                    using (Log.IncrementIndent())
                    {
                        if (zero)
                        {
                            Log.WriteLine("Wchodzi w wartości zero");
                        }
                        else
                        {
                            // Nominal path: a wliczane element falls back to it when no days were
                            // worked, because dividing by zero days could not average it.
                            if (rozliczane || indywidualnie || wliczane && praca.Dni == 0)
                            {
                                if (wliczane)
                                    Log.WriteLine("Wchodzi wg wartości nominalnej (dni pracy==0)");
                                else
                                    Log.WriteLine("Wchodzi wg wartości nominalnej");
                                double podstawa;
                                Time czasElementu;
                                // The value is computed against the month's norm time, giving an
                                // amount and the time it covers.
                                WyliczWartośćElementu(wypElement, norma.Czas, false, out podstawa, out czasElementu);
                                Log.WriteLine("Wartość: {0}/{1}", podstawa, czasElementu);
                                if (indywidualnie)
                                {
                                    // The coefficient is computed over the whole selected list, so
                                    // it is shared by every individually treated element in this
                                    // call.
                                    if (wspolczynnik == -1.0)
                                        wspolczynnik = this.Wylicz_Wspolczynnik(list, priorytet, okres);
                                    podstawa = podstawa * wspolczynnik;
                                    Log.WriteLine("Po przeliczeniu: {0}", (object)podstawa);
                                }
                                // Example: 4000 over 160 h gives 25 per hour added to czas1; a
                                // zero time gives 0 instead of a division.
                                double podstawaWg = czasElementu == Time.Zero ? 0.0 : podstawa / czasElementu.TotalHours;
                                Log.WriteLine("Podstawa/h: {0}", (object)podstawaWg);
                                czas1 += podstawaWg;
                            }
                            else if (wliczane)
                            {
                                Log.WriteLine("Element: {0}", (object)wypElement.ToLog());
                                double num = (double)wypElement.Wartosc;
                                Log.WriteLine("Wartość: {0}", (object)num);
                                // Sum of the element's components of the Akordy kind, which are
                                // subtracted from the element value before averaging.
                                double d = (double)wypElement[RodzajSkładnikaWypłaty.Akordy].Cast<WypSkladnik>().Sum<WypSkladnik>((Func<WypSkladnik, Decimal>)(s => s.Wartosc));
                                if (d != 0.0)
                                {
                                    Log.WriteLine("Korekta dla składników rozliczanych: {0}", (object)d);
                                    num -= d;
                                    Log.WriteLine("Wartość po korekcie: {0}", (object)num);
                                }
                                // Example: value 1000 less 200 gives 800; over 160 worked hours
                                // that is 5 per hour, and over 20 worked days it is 40 per day.
                                double podstawaWg = praca.Czas == Time.Zero ? 0.0 : num / praca.Czas.TotalHours;
                                Log.WriteLine("Podstawa/h: {0}", (object)podstawaWg);
                                czas2 += podstawaWg;
                                podstawaWg = praca.Dni == 0 ? 0.0 : num / (double)praca.Dni;
                                Log.WriteLine("Podstawa/dni: {0}", (object)podstawaWg);
                                dni += podstawaWg;
                            }
                            // Periodically settled and individually treated elements also add
                            // their leave deviations to the averaged hourly and daily rates, split
                            // over worked time the same way.
                            if (rozliczane || indywidualnie)
                            {
                                double num = (double)OdchyłkiUrlop(wypElement);
                                Log.WriteLine("Wartość odchyłek: {0}", (object)num);
                                double podstawaWg = praca.Czas == Time.Zero ? 0.0 : num / praca.Czas.TotalHours;
                                Log.WriteLine("Podstawa/h: {0}", (object)podstawaWg);
                                czas2 += podstawaWg;
                                podstawaWg = praca.Dni == 0 ? 0.0 : num / (double)praca.Dni;
                                Log.WriteLine("Podstawa/dni: {0}", (object)podstawaWg);
                                dni += podstawaWg;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Results land in Składnik as Czas and Dni (the absence norm), Podstawa1 and Podstawa2;
        /// with no absence only Podstawa1 is set.
        /// </summary>
        public override void NaliczPodstawy()
        {
            Log.WriteLine("NALICZANIE PODSTAW URLOPU OKOLICZNOŚCIOWEGO");
            Log.WriteLine("PRACOWNIK:               {0}", (object)this.Pracownik);
            if (this.Element is WypElementNieobecność)
                Log.WriteLine("NIEOBECNOŚĆ:             {0}", (object)((WypElementNieobecność)this.Element).Nieobecność.Definicja.Nazwa);
            Log.WriteLine("ROZLICZANY OKRES:        {0}", (object)this.Składnik.Okres);
            // Every period ending in 2024 or later takes the combined-base path and skips the
            // hours/days comparison.
            bool rok1_2024 = this.Składnik.Okres.To.Year >= 2024;
            using (Log.IncrementIndent())
            {
                double podstawaAktualna;
                double wliczajCzas;
                double wliczajDni;
                // Employment period as of the component's start date.
                FromTo okresZatrudnienia = this.OkresZatrudnienia(this.Składnik.Okres.From);
                Log.WriteLine("Okres zatrudnienia:      {0}", (object)okresZatrudnienia);
                // Intersection with the calendar month of the start date only, so a component
                // spanning several months is valued on its first month.
                FromTo okres = okresZatrudnienia * (FromTo)new YearMonth(this.Składnik.Okres.From);
                Log.WriteLine("Zatrudnienie w miesiącu: {0}", (object)okres);
                CzasDni norma = this.Pracownik.Czasy.Norma(okres);
                Log.WriteLine("Norma czasu pracy:       {0}/{1}", (object)norma.Czas, (object)norma.Dni);
                CzasDni pracowany = this.Pracownik.Czasy.Praca(okres);
                // The downtime zone is looked up by name; when it is missing no downtime is
                // subtracted.
                DefinicjaStrefy przestoj = KalendModule.GetInstance((ISessionable)this.Pracownik).DefinicjeStref.WgNazwy["$Przestój"];
                if (przestoj != null)
                {
                    CzasDni czasDni = this.Pracownik.Czasy.Praca(okres, przestoj);
                    pracowany = pracowany - czasDni;
                    Log.WriteLine("Przestój:                {0}/{1}", (object)czasDni.Czas, (object)czasDni.Dni);
                }
                Log.WriteLine("Czas przepracowany:      {0}/{1}", (object)pracowany.Czas, (object)pracowany.Dni);
                // Adds the net time of the extra work zones and its day equivalent to both parts
                // of the worked time before averaging.
                CzasDni korektaUbs = this.DoliczGodzinyPracyUbs(okres, 1, pracowany.Czas);
                pracowany = new CzasDni(pracowany.Czas + korektaUbs.Czas, pracowany.Dni + korektaUbs.Dni);
                Log.WriteLine("Czas przepracowany po przeliczeniu UBS:      {0}/{1}", (object)pracowany.Czas, (object)pracowany.Dni);
                Log.WriteLine("Wyliczanie podstaw");
                using (Log.IncrementIndent())
                    this.LiczPodstawy(okres, norma, pracowany, out podstawaAktualna, out wliczajCzas, out wliczajDni);

                Log.WriteLine("Podstawa wg aktualnej:   {0}", podstawaAktualna);
                Log.WriteLine("Podstawa 'wliczaj':      {0}/{1}", wliczajCzas, wliczajDni);
                CzasDni normaNieobecnosci;
                if (this.Nieobecność == null)
                {
                    normaNieobecnosci = CzasDni.Empty;
                }
                else
                {
                    normaNieobecnosci = OkresNieobecności.Norma(this.Pracownik.Czasy.KalkPlanu, this.Nieobecność, this.Składnik.Okres);
                    Log.WriteLine("Norma w okresie nieobecności:  {0}/{1}", normaNieobecnosci.Czas, normaNieobecnosci.Dni);
                }
                // The averaged rates are scaled to the absence so the hourly and daily methods can
                // be compared. Example: 5/h × 8 h = 40 against 40/day × 1 day = 40.
                double wgCzasu = wliczajCzas * normaNieobecnosci.Czas.TotalHours;
                double wgDni = wliczajDni * (double)normaNieobecnosci.Dni;
                bool zawszeWgDni = this.ZawszeWgDni;
                // The method comparison applies only to periods ending before 2024.
                bool wyborMetody = !rok1_2024 ? true : false;
                if (wyborMetody)
                {
                    Log.WriteLine("Wybór metody (czas/dni):  {0}/{1}", wgCzasu, wgDni);
                    Log.WriteLine("Elementy 'wliczać':       {0}", (object)(zawszeWgDni ? "zawsze wg dni" : "wg korzystniejszej czas/dni"));
                }
                // A negative sum of the current and averaged bases is reset to zero for both
                // parts, so a negative correction cannot yield a negative base; wliczajDni is left
                // unchanged.
                if (rok1_2024 && (podstawaAktualna + wliczajCzas < 0.0) )
                {
                    Log.WriteLine("Wyzerowano ujemnę podstawę({0})", podstawaAktualna + wliczajCzas);
                    podstawaAktualna = 0.0;
                    wliczajCzas = 0.0;
                }
                Log.WriteLine("Podsumowanie");

                using (Log.IncrementIndent())
                {
                    // Mirrors the selection made when saving below, so the summary shows the
                    // figures actually written.
                    if (rok1_2024 || !zawszeWgDni && wgCzasu > wgDni)
                    {
                        Log.WriteLine("Podstawa razem:  {0}", (podstawaAktualna + wliczajCzas));
                    }
                    else
                    {
                        Log.WriteLine("Podstawa ~czas:  {0}", (podstawaAktualna));
                        Log.WriteLine("Podstawa ~dni:   {0}", wliczajDni);
                    }
                    Log.WriteLine("Czas:  {0}", normaNieobecnosci.Czas);
                    Log.WriteLine("Dni:   {0}", normaNieobecnosci.Dni);
                }
                if (!this.logOnly)
                {
                    if (this.Nieobecność == null)
                    {
                        // Without an absence there is no norm to set, so Czas and Dni stay as they
                        // were and only the combined base is stored.
                        this.Składnik.Podstawa1 = new Soneta.Types.DoubleCy(podstawaAktualna + wliczajCzas);
                    }
                    else
                    {
                        this.Składnik.Czas = normaNieobecnosci.Czas;
                        this.Składnik.Dni = normaNieobecnosci.Dni;
                        if (rok1_2024)
                        {
                            this.Składnik.Podstawa1 = new Soneta.Types.DoubleCy(podstawaAktualna + wliczajCzas);
                            this.Składnik.Podstawa2 = (Soneta.Types.DoubleCy)0M;
                        }
                        else if (zawszeWgDni || wgCzasu <= wgDni)
                        {
                            // Daily method: the current hourly base goes to Podstawa1 and the
                            // averaged daily base to Podstawa2.
                            this.Składnik.Podstawa1 = new Soneta.Types.DoubleCy(podstawaAktualna);
                            this.Składnik.Podstawa2 = new Soneta.Types.DoubleCy(wliczajDni);
                        }
                        else
                        {
                            // Hourly method: both hourly parts are combined in Podstawa1 and
                            // Podstawa2 is cleared.
                            this.Składnik.Podstawa1 = new Soneta.Types.DoubleCy(podstawaAktualna + wliczajCzas);
                            this.Składnik.Podstawa2 = (Soneta.Types.DoubleCy)0.0M;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the net time of extra work zones across okres and its equivalent in whole days.
        /// czasOrginalny only feeds the logged total.
        /// </summary>
        private CzasDni DoliczGodzinyPracyUbs(FromTo okres, int maxMies, Time czasOrginalny)
        {
            YearMonth miesiac = okres.ToYearMonth();
            Time strefyDodatkowe = Time.Zero;
            // Holds one entry for the month of okres; every day's net time is added to it, and it
            // is used only for the log.
            Dictionary<YearMonth, Time> dictionary = new Dictionary<YearMonth, Time>()
            {
              {
                miesiac,
                Time.Zero
              }
            };
            Time czasDnia;
            foreach (Date data in okres)
            {
                // Days with no work record are skipped.
                DzienPracy dzienPracy = this.Pracownik.DniPracy[data];
                if (dzienPracy != null)
                {
                    czasDnia = Time.Zero;
                    foreach (StrefaPracy strefa in dzienPracy.Strefy)
                    {
                        if (strefa != null)
                        {
                            // Zones coded "WP" and "ONG" reduce the extra time. "OWP", "NDO" and
                            // "PNDW" increase it, and any other code is ignored.
                            if (strefa.Definicja.Kod == "WP")
                            {
                                strefyDodatkowe -= strefa.Czas;
                                czasDnia -= strefa.Czas;
                            }
                            if (strefa.Definicja.Kod == "OWP")
                            {
                                strefyDodatkowe += strefa.Czas;
                                czasDnia += strefa.Czas;
                            }
                            if (strefa.Definicja.Kod == "NDO")
                            {
                                strefyDodatkowe += strefa.Czas;
                                czasDnia += strefa.Czas;
                            }
                            if (strefa.Definicja.Kod == "ONG")
                            {
                                strefyDodatkowe -= strefa.Czas;
                                czasDnia -= strefa.Czas;
                            }
                            if (strefa.Definicja.Kod == "PNDW")
                            {
                                strefyDodatkowe += strefa.Czas;
                                czasDnia += strefa.Czas;
                            }
                        }
                    }

                    dictionary[miesiac] = dictionary[miesiac] + czasDnia;
                }
            }
            Log.WriteLine("");
            Log.WriteLine("Zliczamy strefy dodatkowe UBS niewliczane do czasu pracy:");
            Log.WriteLine("Wliczane miesiące");
            using (Log.IncrementIndent())
            {
                foreach (KeyValuePair<YearMonth, Time> keyValuePair in dictionary)
                {
                    Log.WriteLine("{0}: {1}", keyValuePair.Key.ToString((string)null, new CultureInfo("pl-PL")), keyValuePair.Value);
                }
            }
            Time razem = czasOrginalny + strefyDodatkowe;
            Log.WriteLine("Razem czas przepracowany UBS: {0} + {1} = {2}", czasOrginalny, strefyDodatkowe, razem);
            Log.WriteLine("");
            // A full day is 8 hours times the employment fraction as of the start of okres; for
            // example, a 0.5 fraction gives 4 hours.
            Time dobaEtatu = new Time(8, 0) * (double)this.Pracownik[okres.From].Etat.Wymiar;
            double dni = 0.0;
            // A zero or negative day length leaves the day count at 0 instead of dividing.
            if (dobaEtatu > Time.Zero)
                dni = System.Math.Round((double)(strefyDodatkowe / dobaEtatu), 0);
            int liczbaDni = int.Parse(dni.ToString());
            return new CzasDni(strefyDodatkowe, liczbaDni);
        }

        /// <summary>
        /// The leave-base settings come from the absence section of the element definition.
        /// </summary>
        protected override Soneta.Place.PodstawaUrlopu PodstawaUrlopu(DefinicjaElementu definicja) => definicja.Nieobecnosci.Urlop;

        /// <summary>
        /// Calling this always throws NotSupportedException.
        /// </summary>
        protected override bool WgCzasuPracy() => throw new NotSupportedException("Soneta.Place.NaliczanieOkolicznosciowy.WgCzasuPracy");

        /// <summary>
        /// Calling this always throws NotSupportedException. LiczPodstawy reads the payment-date
        /// option from the configuration itself.
        /// </summary>
        protected override bool WgDatyWypłaty() => throw new NotSupportedException("Soneta.Place.NaliczanieOkolicznosciowy.WgDatyWypłaty");

        /// <summary>
        /// Accepts current-value and three-month types, the ones taken by payment date; okres is
        /// not consulted.
        /// </summary>
        private bool WlicznyWgDaty(WypElement e, FromTo okres)
        {
            DefinicjaElementu definicja = this.PodstawaUrlopu(e);
            switch (this.PodstawaUrlopu(definicja).Typ)
            {
                case TypPodstawyUrlopu.Obecna:
                case TypPodstawyUrlopu.Wynagrodzenia3M:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts periodically settled and coefficient-rule types, the ones taken by period; okres
        /// is not consulted.
        /// </summary>
        private bool WlicznyWgOkresu(WypElement e, FromTo okres)
        {
            DefinicjaElementu definicja = this.PodstawaUrlopu(e);
            switch (this.PodstawaUrlopu(definicja).Typ)
            {
                case TypPodstawyUrlopu.ObecnaRozliczanieOkresowe:
                case TypPodstawyUrlopu.ZasadyWspolczynnikaUrlopu:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// When true, the daily method is used for periods before 2024 even when the hourly figure
        /// is higher.
        /// </summary>
        public bool ZawszeWgDni => this.Składnik.Module.Config.Nieobecności.UrlopOkolicznościowy.ZawszeWgDni;
    }
}
