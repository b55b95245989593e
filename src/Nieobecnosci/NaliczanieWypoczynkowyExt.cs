/*
 * Computes the base amounts for annual leave pay on a payroll component and writes a step-by-step
 * trace to the calculation log. NaliczPodstawy is the entry point. It sends temporary workers to
 * the 2016 or 2017 helper. For everyone else it takes a past-months base from WyliczWliczać1M and
 * a current-month hourly base from WyliczWliczaćAktualną, then stores both on Składnik. If no past
 * months qualify, the whole calculation goes to the occasional-leave calculator. With logOnly set,
 * each write to Składnik in this class is skipped, so the run only produces the log.
 */
using System;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Langs;
using Soneta.Place;
using Soneta.Tools;
using Soneta.Types;
using System.Globalization;
using System.Collections.Generic;

namespace dorbenor.timetracking.place.Nieobecnosci
{
    /// <summary>
    /// Annual-leave variant of NaliczanieUrlop. Its configuration overrides read the
    /// UrlopWypoczynkowy section of the module's absence settings, and it replaces the base
    /// calculation with one that adjusts worked hours by work-zone codes.
    /// </summary>
    [TranslateIgnore]
    public class NaliczanieWypoczynkowyExt : NaliczanieUrlop
    {

        /// <summary>
        /// Month count set through OkresPodstawy. Both constructors set it to -1, which means "not
        /// set", so Wylicz_MaxMies falls back to the element definition or the employee's record.
        /// </summary>
        private int okresPodstawy;

        /// <summary>
        /// Public entry point; it always runs a real calculation (logOnly false), so results are
        /// written to Składnik.
        /// </summary>
        public NaliczanieWypoczynkowyExt(WypElement element, WypSkladnik składnik)
            : base(element, składnik, false)
        {
            this.okresPodstawy = -1;
        }

        /// <summary>
        /// Lets a caller ask for a log-only run, in which NaliczPodstawy and the temporary-worker
        /// helpers return before touching Składnik.
        /// </summary>
        internal NaliczanieWypoczynkowyExt(WypElement element, WypSkladnik składnik, bool logOnly)
            : base(element, składnik, logOnly)
        {
            this.okresPodstawy = -1;
        }

        protected override bool GetPrzeliczajElementyWWalucie()
        {
            return this.Module.Config.Nieobecności.UrlopWypoczynkowy.PrzeliczajElementyWWalucie;
        }

        /// <summary>
        /// Takes the setting from configuration only; the element and args are ignored.
        /// </summary>
        protected override bool GetWgDatyKursu(WypElement element, NaliczanieUrlop.WgDatyKursuArgs args)
        {
            return this.Module.Config.Nieobecności.UrlopWypoczynkowy.WgDatyKursu;
        }

        public override void NaliczPodstawy()
        {
            this.Log.WriteLine("NALICZANIE PODSTAW URLOPU WYPOCZYNKOWEGO");
            // Holds the working-time norm inside the absence. It is what ends up in Składnik.Czas
            // and Składnik.Dni, not the norm of the month.
            CzasDni czasDni;
            this.Log.WriteLine("PRACOWNIK:               {0}", new object[] {
        (object) this.Pracownik
      });
            if (this.Nieobecność != null)
                this.Log.WriteLine("NIEOBECNOŚĆ:             {0}", new object[] {
          (object) this.Nieobecność.Definicja.Nazwa
        });
            this.Log.WriteLine("ROZLICZANY OKRES:        {0}", new object[1]
            {
        this.Składnik.Okres.ToString((string) null, new CultureInfo("pl-PL"))
            });
            // Without an absence the norm stays empty, and the final write later sets only
            // Podstawa1.
            if (this.Nieobecność == null)
            {
                czasDni = CzasDni.Empty;
            }
            else
            {
                czasDni = OkresNieobecności.Norma(this.Pracownik.Czasy.KalkPlanu, this.Nieobecność, this.Składnik.Okres);
                this.Log.WriteLine("Norma w okresie nieobecności:  {0}/{1}", new object[2]
                {
          (object) czasDni.Czas,
          (object) czasDni.Dni
                });
            }
            // The temporary-worker path ends the calculation here; none of the steps below run for
            // such an employee.
            if (this.Element.PracHistoria.Etat.PracownikTymczasowy)
            {
                using (this.Log.IncrementIndent())
                {
                    this.Log.WriteLine("PRACOWNIK TYMCZASOWY");
                    this.WyliczTymczasowy(czasDni);
                }
            }
            else
            {
                // Chooses how the result is split. From 2004 on, all parts are added into
                // Podstawa1; before that, the hourly part and the daily part go to Podstawa1 and
                // Podstawa2 separately.
                bool urlop2004 = this.Składnik.Okres.To.Year >= 2004;
                FromTo okresZatrudnienia = this.OkresZatrudnienia(this.Składnik.Okres.From);
                this.Log.WriteLine("Okres zatrudnienia:      {0}", new object[1]
                {
          okresZatrudnienia.ToString((string) null, new CultureInfo("pl-PL"))
                });
                // The month limit is worked out for the element's period end, while the employment
                // period is taken from the component period start.
                int maxMies = this.Wylicz_MaxMies(this.Element.Okres.To);
                this.Log.WriteLine("Max.ilość miesięcy ~dni/czasu: {0}", new object[1]
                {
          (object) maxMies
                });
                // Separate month limit for elements with large swings in amount, used by the
                // second pass inside WyliczWliczać1M.
                int podstawaUrlopuZmienne = this.Pracownik[this.Element.Okres.To].Nieobecnosci.PodstawaUrlopuZmienne;
                this.Log.WriteLine("Max.ilość miesięcy ~dni/czasu (elementy o znacznych wahaniach wysokości): {0}", new object[1]
                {
          (object) podstawaUrlopuZmienne
                });
                this.Log.WriteLine("Wyliczanie podstawy ~dni/czasu");
                bool bdni;
                double pdni;
                double pdniZm;
                using (this.Log.IncrementIndent())
                    this.WyliczWliczać1M(okresZatrudnienia, maxMies, podstawaUrlopuZmienne, urlop2004, out bdni, out pdni, out pdniZm);
                // bdni is false only when neither pass of WyliczWliczać1M found a month, so no
                // past pay can form the base.
                if (!bdni)
                {
                    using (this.Log.IncrementIndent())
                    {
                        this.Log.WriteLine("Nie znaleziono miesiecy do podstawy ~dni/czasu");
                        this.Log.WriteLine("Urlop wypoczynkowy liczony jak okolicznościowy");
                    }
                    // The occasional-leave calculator gets the same element, component and logOnly
                    // flag and produces the whole result, so nothing below runs.
                    this.WyliczJakOkolicznościowy();
                    return;
                }
                FromTo zatrmies = okresZatrudnienia;
                // Cuts the employment period down to the month of the component period start. Its
                // working-time norm then serves as the divisor for the current-month hourly base.
                FromTo okres = zatrmies * new YearMonth(this.Składnik.Okres.From);
                this.Log.WriteLine("Zatrudnienie w miesiącu: {0}", new object[1]
                {
          okres.ToString((string) null, new CultureInfo("pl-PL"))
                });
                var norma = this.Pracownik.Czasy.Norma(okres);
                Time czas = norma.Czas;
                this.Log.WriteLine("Norma czasu pracy w miesiącu:  {0}", new object[1]
                {
          (object) czas
                });
                this.Log.WriteLine("Wyliczanie podstawy ~czasu (wg wartości nominalnej)");
                double pczas;
                using (this.Log.IncrementIndent())
                {
                    this.WyliczWliczaćAktualną(okres, czas, out pczas);
                    this.Log.WriteLine("Podstawa ~czas:  {0}", new object[1]
                    {
            (object) pczas
                    });
                }
                this.Log.WriteLine("Podsumowanie");
                using (this.Log.IncrementIndent())
                {
                    if (!urlop2004)
                    {
                        this.Log.WriteLine("Podstawa ~czas:  {0}", new object[1]
                        {
              (object) pczas
                        });
                        this.Log.WriteLine("Podstawa ~dni:   {0}", new object[1]
                        {
              pdni + pdniZm
                        });
                    }
                    else
                    {
                        // Only in the 2004+ case is a negative total reset. All three parts are
                        // cleared together so the stored sum becomes exactly zero.
                        if (pczas + pdni + pdniZm < 0.0)
                        {
                            this.Log.WriteLine("Wyzerowano ujemnę podstawę({0})", new object[1]
                            {
                pczas + pdni + pdniZm
                            });
                            pczas = 0.0;
                            pdni = 0.0;
                            pdniZm = 0.0;
                        }
                        this.Log.WriteLine("Podstawa razem:  {0}", new object[1]
                        {
              pczas + pdni + pdniZm
                        });
                    }
                    this.Log.WriteLine("Czas:  {0}", new object[1]
                    {
            (object) czasDni.Czas
                    });
                    this.Log.WriteLine("Dni:   {0}", new object[1]
                    {
            (object) czasDni.Dni
                    });
                }
                // A log-only run stops after the summary, leaving Składnik as it was.
                if (this.logOnly)
                    return;
                // With no absence, only Podstawa1 is set. Podstawa2, Czas and Dni keep whatever
                // values they already had.
                if (this.Nieobecność == null)
                {
                    this.Składnik.Podstawa1 = new DoubleCy(pczas + pdni + pdniZm);
                    return;
                }
                else if (urlop2004)
                {
                    this.Składnik.Podstawa1 = new DoubleCy(pczas + pdni + pdniZm);
                    this.Składnik.Podstawa2 = DoubleCy.Zero;
                }
                else
                {
                    this.Składnik.Podstawa1 = new DoubleCy(pczas);
                    this.Składnik.Podstawa2 = new DoubleCy(pdni + pdniZm);
                }
                // Czas and Dni come from the absence norm found at the start, not from the current
                // month's norm.
                this.Składnik.Czas = czasDni.Czas;
                this.Składnik.Dni = czasDni.Dni;
            }
        }

        /// <summary>
        /// Reads the pay-base rule from the Urlop setting of the definition's absence section.
        /// </summary>
        protected override PodstawaUrlopu PodstawaUrlopu(
          DefinicjaElementu definicja)
        {
            return definicja.Nieobecnosci.Urlop;
        }

        protected override bool WgCzasuPracy()
        {
            return this.Module.Config.Nieobecności.UrlopWypoczynkowy.WgCzasuPracy;
        }

        protected override bool WgDatyWypłaty()
        {
            return this.Module.Config.Nieobecności.UrlopWypoczynkowy.WgDatyWypłaty;
        }

        /// <summary>
        /// Priority order: a value set through OkresPodstawy (anything other than -1) wins. Next
        /// comes a non-standard period on a leave-type algorithm definition. Otherwise the
        /// employee's record for the given date decides. For example, with OkresPodstawy set to 3,
        /// the result is 3 whatever the definition says.
        /// </summary>
        private int Wylicz_MaxMies(Date data)
        {
            if (this.okresPodstawy != -1)
                return this.okresPodstawy;
            if (this.Element.Definicja.Algorytm.Typ == TypAlgorytmuElementu.Urlop && !this.Element.Definicja.Algorytm.JakUrlopWypoczynkowy.StdOkresPodstawy)
                return this.Element.Definicja.Algorytm.JakUrlopWypoczynkowy.OkresPodstawy;
            return this.Pracownik[data].Nieobecnosci.PodstawaUrlopu;
        }

        /// <summary>
        /// Virtual, so a subclass can supply another fallback when no past months qualify for the
        /// base.
        /// </summary>
        protected virtual void WyliczJakOkolicznościowy()
        {
            new NaliczanieOkolicznosciowyExt(this.Element, this.Składnik, this.logOnly).NaliczPodstawy();
        }

        /// <summary>
        /// Components whose period ends before 1 June 2017 use the 2016 rules; all later ones use
        /// the 2017 rules. The absence norm is passed on unchanged.
        /// </summary>
        protected virtual void WyliczTymczasowy(CzasDni normanie)
        {
            if (this.Składnik.Okres.To < new Date(2017, 6, 1))
                this.WyliczTymczasowy2016(normanie);
            else
                this.WyliczTymczasowy2017(normanie);
        }

        /// <summary>
        /// Only the day and hour rates from the helper are used; its own norm output is discarded
        /// in favour of the absence norm passed in.
        /// </summary>
        private void WyliczTymczasowy2016(CzasDni normanie)
        {
            double pdni;
            double pczas;
            CzasDni czasDni;
            new NaliczanieUrlop.PracownikTymczasowy2016(this).Wylicz_Podstawa(false, out pdni, out pczas, out czasDni);
            if (this.Element.Definicja.Zaokraglenie.Podstawa)
            {
                pdni = Soneta.Tools.Math.Round(pdni, 2);
                pczas = Soneta.Tools.Math.Round(pczas, 2);
                this.Log.WriteLine("Podstawa po zaokrągleniu: {0}/godz.", new object[1]
                {
          (object) pczas
                });
                this.Log.WriteLine("                          {0}/dzień", new object[1]
                {
          (object) pdni
                });
            }
            if (this.logOnly)
                return;
            // The configuration chooses one base, and only that one is written. Per day goes to
            // Podstawa2, per hour goes to Podstawa1, and the other field keeps its earlier value.
            if (this.Element.Module.Config.Nieobecności.UrlopWypoczynkowy.TymczasowiNaDni)
                this.Składnik.Podstawa2 = new DoubleCy(pdni);
            else
                this.Składnik.Podstawa1 = new DoubleCy(pczas);
            this.Składnik.Dni = normanie.Dni;
            this.Składnik.Czas = normanie.Czas;
        }

        /// <summary>
        /// Unlike the 2016 rules, only the hourly base is rounded and stored, and only Czas is
        /// copied from the norm.
        /// </summary>
        private void WyliczTymczasowy2017(CzasDni normanie)
        {
            double pdni;
            double pczas;
            CzasDni czasDni;
            new NaliczanieUrlop.PracownikTymczasowy2017(this).Wylicz_Podstawa(false, out pdni, out pczas, out czasDni);
            if (this.Element.Definicja.Zaokraglenie.Podstawa)
            {
                pczas = Soneta.Tools.Math.Round(pczas, 2);
                this.Log.WriteLine("Podstawa po zaokrągleniu: {0}/godz.", new object[1]
                {
          (object) pczas
                });
            }
            if (this.logOnly)
                return;
            this.Składnik.Podstawa1 = new DoubleCy(pczas);
            this.Składnik.Czas = normanie.Czas;
        }

        /// <summary>
        /// Outputs: bdni tells whether any month was found, razem is the final per-day or per-hour
        /// base, and pdniZm is the base from elements with large swings in amount.
        /// </summary>
        protected virtual void WyliczWliczać1M(
          FromTo zatrudnienie,
          int maxMies,
          int maxMiesZm,
          bool urlop2004,
          out bool bdni,
          out double razem,
          out double pdniZm)
        {
            this.Log.WriteLine("Start naliczania: " + this.StartNaliczania.ToString());
            this.Log.WriteLine("Elementy o małych wahaniach wysokości");
            double pczas = 0.0;
            Time przepracowany = Time.Zero;
            using (this.Log.IncrementIndent())
                bdni = this.Wylicz_PodstawaDni(zatrudnienie, maxMies, false, urlop2004, out razem, false, false, out pczas, out przepracowany);
            this.Log.WriteLine("Elementy o znacznych wahaniach wysokości");
            using (this.Log.IncrementIndent())
            {
                // The non-short-circuit | makes the second pass run even when the first already
                // found months, so pdniZm is always filled from it when such elements are defined.
                if (this.Element.Module.DefElementow.ElementyOZnacznychWahaniachWysokości)
                    bdni = bdni | this.Wylicz_PodstawaDni(zatrudnienie, maxMiesZm, false, urlop2004, out pdniZm, true, false, out _, out _);
                else
                {
                    pdniZm = 0.0;
                    this.Log.WriteLine("Brak definicji elementów o znacznych wahaniach wysokości");
                }
            }
            int mies = 0;
            // Keeps the first pass's result, because razem is overwritten below and this value is
            // only needed as a fallback.
            double pdni = razem;
            YearMonth yearMonth = new YearMonth(this.StartNaliczania);
            razem = 0.0;
            Time totalStrefyWliczane = Time.Zero;
            var miesiace = new Dictionary<YearMonth, Time>();
            // Walks back one month at a time, starting with the month before the start date, for
            // at most maxMies months. For example, a start in March 2024 with maxMies 3 visits
            // February, January and December 2023.
            while (mies < maxMies)
            {
                yearMonth = yearMonth.AddMonths(-1);
                // The month is added before the employment check, so the month where employment
                // ran out still shows in the log with zero hours. Months only go backwards, so Add
                // never meets a duplicate key.
                miesiace.Add(yearMonth, Time.Zero);
                FromTo zatrudnienieWMiesiacu = zatrudnienie * yearMonth.ToFromTo();
                // An empty overlap means the employee was not employed in that month; older months
                // are not checked.
                if (zatrudnienieWMiesiacu == FromTo.Empty)
                {
                    break;
                }
                else
                {
                    foreach (Date day in zatrudnienieWMiesiacu)
                    {
                        DzienPracy dniPracy = this.Pracownik.DniPracy[day];

                        if (dniPracy != null)
                        {
                            Time appendDay = Time.Zero;
                            foreach (Soneta.Kalend.StrefaPracy strefaPracy in dniPracy.Strefy)
                            {
                                if (strefaPracy != null)
                                {
                                    // Zones coded WP and ONG reduce the counted hours, and zones
                                    // coded OWP, NDO and PNDW add to them. Zones with any other
                                    // code are ignored.
                                    if (strefaPracy.Definicja.Kod == "WP")
                                    {
                                        totalStrefyWliczane -= strefaPracy.Czas;
                                        appendDay -= strefaPracy.Czas;
                                    }
                                    if (strefaPracy.Definicja.Kod == "OWP")
                                    {
                                        totalStrefyWliczane += strefaPracy.Czas;
                                        appendDay += strefaPracy.Czas;
                                    }
                                    if (strefaPracy.Definicja.Kod == "NDO")
                                    {
                                        totalStrefyWliczane += strefaPracy.Czas;
                                        appendDay += strefaPracy.Czas;
                                    }
                                    if (strefaPracy.Definicja.Kod == "ONG")
                                    {
                                        totalStrefyWliczane -= strefaPracy.Czas;
                                        appendDay -= strefaPracy.Czas;
                                    }
                                    if (strefaPracy.Definicja.Kod == "PNDW")
                                    {
                                        totalStrefyWliczane += strefaPracy.Czas;
                                        appendDay += strefaPracy.Czas;
                                    }
                                }
                            }
                            // Stores each day's net zone adjustment in the month's total, which is
                            // only used for the log.
                            miesiace[yearMonth] += appendDay;
                        }
                    }
                }

                mies++;
            }
            // This keeps the unadjusted hours so the log can show the sum as przepracowanyBezStref +
            // zones = total.
            Time przepracowanyBezStref = przepracowany;
            przepracowany = przepracowany + totalStrefyWliczane;
            // Hourly rate = pczas / adjusted hours. For example, pczas 3000 with 160 hours worked
            // and zones of +8 hours gives 3000 / 168 ≈ 17.86. If the adjusted hours are zero or
            // negative, the first pass's per-day result is used instead.
            razem = przepracowany.TotalHours > 0 ? pczas / przepracowany.TotalHours : pdni;

            // The breakdown of months and hours is logged only when a non-zero base came out.
            if (razem != 0)
            {
                this.Log.WriteLine("");
                this.Log.WriteLine("Zliczamy strefy dodatkowe BRIRITOR niewliczane do czasu pracy:");
                this.Log.WriteLine("Wliczane miesiące");
                using (this.Log.IncrementIndent())
                {
                    foreach (KeyValuePair<YearMonth, Time> entry in miesiace)
                    {
                        this.Log.WriteLine("{0}: {1}", entry.Key.ToString((string?)null, new CultureInfo("pl-PL")), entry.Value);
                    }
                }
                this.Log.WriteLine("Razem czas przepracowany: {0} + {1} = {2}", przepracowanyBezStref, totalStrefyWliczane, przepracowany);
            }
            this.Log.WriteLine("Podstawa ~dni/godz BRIRITOR:       {0}", new object[1]
            {
        (object) razem
            });
            this.Log.WriteLine("");
        }

        /// <summary>
        /// Uses only the hourly base from Wylicz_PodstawaCzas; the average it also returns is
        /// dropped.
        /// </summary>
        protected virtual void WyliczWliczaćAktualną(
          FromTo zatrmies,
          Time norma,
          out double pczas)
        {
            decimal czasAvg;
            this.Wylicz_PodstawaCzas(zatrmies, norma, out pczas, out czasAvg, false, false);
        }

        /// <summary>
        /// Write-only. A value set here takes priority over the configured month count in
        /// Wylicz_MaxMies. Setting -1 brings back the default lookup.
        /// </summary>
        public int OkresPodstawy
        {
            set
            {
                this.okresPodstawy = value;
            }
        }

        /// <summary>
        /// When no start date was set on the base class, the start of the absence's effective
        /// period is used, or the element period start when there is no absence. WyliczWliczać1M
        /// counts months back from this date.
        /// </summary>
        protected override Date StartNaliczania
        {
            get
            {
                Date startNaliczania = base.StartNaliczania;
                return startNaliczania == Date.Empty ? (this.Nieobecność == null ? this.Element.Okres.From : this.Nieobecność.EfektywnyOkres.From) : startNaliczania;
            }
            set
            {
                base.StartNaliczania = value;
            }
        }
    }
}
