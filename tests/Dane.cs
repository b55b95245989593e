/*
 * Builds test data for one employee in a fresh session. The constructor registers a "Standard"
 * calendar and two pay element definitions, "Wynagrodzenie zasadnicze" flagged as base pay and
 * "Nadgodziny". It then gives the employee a full-time post on that calendar with a monthly
 * nominal grade tied to the base pay definition, and registers zone definitions by code. Zone
 * definitions are cached in a dictionary, so each code is registered with the calendar module
 * once. The helpers record workdays, create pay elements and components in the pay module, and
 * read the add-on's configuration for the same session.
 */
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;

namespace dorbenor.timetracking.place.Tests
{
    /// <summary>
    /// The host's data for one employee: a full-time post on the standard calendar with a monthly
    /// grade of 5000, zone definitions by code, and the pay element definitions the jobs use.
    /// </summary>
    internal class Dane
    {
        /// <summary>
        /// All 31 days of March 2026, as a closed day range.
        /// </summary>
        public static readonly FromTo Marzec = new FromTo(new Date(2026, 3, 1), new Date(2026, 3, 31));

        private readonly Dictionary<string, DefinicjaStrefy> strefy = new Dictionary<string, DefinicjaStrefy>();

        /// <summary>
        /// Passing any zone codes replaces the six default codes instead of adding to them. With no
        /// hire date, the post starts on 2020-01-01.
        /// </summary>
        public Dane(decimal stawka = 5000, Date? zatrudniony = null, params string[] kodyStref)
        {
            this.Sesja = new Session();
            this.Kalend = KalendModule.GetInstance(this.Sesja);
            this.Place = PlaceModule.GetInstance(this.Sesja);
            this.Kalendarz = new Kalendarz(this.Sesja, "Standard");
            this.Kalend.Kalendarze.Add(this.Kalendarz);
            // The base pay definition must exist before the grade is built, because the grade
            // refers to it.
            this.Zasadnicze = this.Definicja(1, "Wynagrodzenie zasadnicze");
            this.Zasadnicze.Info.Zasadnicze = true;
            this.Nadgodziny = this.Definicja(2, "Nadgodziny");
            this.Pracownik = new Pracownik(this.Sesja, 1, "Kowalski Jan");
            var od = zatrudniony ?? new Date(2020, 1, 1);
            var zaszeregowanie = new Zaszeregowanie(new Currency(stawka), RodzajStawkiZaszeregowania.MiesiecznaNominalna, Fraction.Full, this.Zasadnicze);
            // The post runs from the hire date to Date.MaxValue, so it covers every later test
            // period.
            this.Historia = this.Pracownik.Historia.Dodaj(od, new Etat(this.Kalendarz, Fraction.Full, zaszeregowanie, new FromTo(od, Date.MaxValue)));
            foreach (var kod in kodyStref.Length > 0 ? kodyStref : new[] { "P", "NP", "NOD", "NDO", "ZWP", "PNDW" })
                this.Strefa(kod);
        }

        public Session Sesja { get; }

        public KalendModule Kalend { get; }

        public PlaceModule Place { get; }

        public Kalendarz Kalendarz { get; }

        public Pracownik Pracownik { get; }

        public PracHistoria Historia { get; }

        public DefinicjaElementu Zasadnicze { get; }

        public DefinicjaElementu Nadgodziny { get; }

        public DefinicjaElementu Definicja(int id, string nazwa)
        {
            var definicja = new DefinicjaElementu(id, nazwa);
            this.Place.DefElementow.Add(definicja);
            return definicja;
        }

        public DefinicjaStrefy Strefa(string kod)
        {
            if (!this.strefy.TryGetValue(kod, out var strefa))
            {
                // Each code is both the name and the code of the definition. Every code except
                // "ZWP" gets true as the third argument.
                this.strefy[kod] = strefa = new DefinicjaStrefy(kod, kod, kod != "ZWP");
                this.Kalend.DefinicjeStref.Add(strefa);
            }
            return strefa;
        }

        /// <summary>Records work on the day: zones given as code, start hour and length in minutes.</summary>
        public void Praca(Date dzien, params (string kod, int od, int minuty)[] strefy)
        {
            // An existing day record for the date is reused, so two calls for the same day add
            // their zones to one record. Start is whole hours only: ("P", 8, 480) is zone P from
            // 8:00 lasting 8:00.
            var dzienPracy = this.Pracownik.DniPracy[dzien] ?? new DzienPracy(dzien);
            foreach (var (kod, od, minuty) in strefy)
                dzienPracy.Dodaj(new StrefaPracy(this.Strefa(kod), new Time(od, 0), new Time(0, minuty)));
            this.Pracownik.DniPracy.Dodaj(dzienPracy);
        }

        /// <summary>A fresh component on a new element of the definition for the period, as the host gives it.</summary>
        public WypSkladnik Skladnik(WypElement element)
        {
            // The component spans the element's whole period and is attached to the element before
            // it is returned.
            var skladnik = new WypSkladnik(element.Okres);
            element.Dodaj(skladnik);
            return skladnik;
        }

        public WypElement Element(DefinicjaElementu definicja, FromTo okres)
        {
            // Adding the element to the module's WypElementy makes it visible to code reading the
            // session's pay elements.
            var element = new WypElement(definicja, this.Pracownik, okres);
            this.Place.WypElementy.Add(element);
            return element;
        }

        /// <summary>
        /// Each read creates a new extender on this session and returns its configuration.
        /// </summary>
        public TimeTrackinPlaceConfig Opcje => new TimeTrackingPlaceExtender { Session = this.Sesja }.TimeTrackinPlaceConfig;
    }
}
