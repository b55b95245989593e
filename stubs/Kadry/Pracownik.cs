// Stand-in for the host's employees and their history (Soneta.Kadry): plain data held in memory,
// with the plan and work calculators over it. Written from how the add-on uses it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.KadryPlace.Agencja;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using Soneta.Waluty;

namespace Soneta.Kadry
{
    public enum StNiepełnosprawności
    {
        Brak,
        Lekki,
        Umiarkowany,
        Znaczny
    }

    public enum RodzajStawkiZaszeregowania
    {
        MiesiecznaNominalna = 0,
        Miesięczna = 0,
        MiesiecznaZachowanie = 1,
        Godzinowa = 2
    }

    public enum TypStawkiZaszeregowania
    {
        Zwykła,
        NajniższeWynagrodzenie
    }

    public enum RodzajeObnizeniaPodstawZUS
    {
        BezMinimalnegoDochodu,
        MinimalnyDochodDeklarowany,
        MinimalnyDochodRozpoczynajacyDzialalnosc
    }

    public class KadryModule : Module
    {
        internal KadryModule(Session session) : base(session)
        {
        }

        public static KadryModule GetInstance(ISessionable session) => session.Session.Get<KadryModule>();

        public KalendModule Kalend => KalendModule.GetInstance(this.Session);

        public List<Pracownik> Pracownicy { get; } = new List<Pracownik>();

        public class WydzialRow
        {
            public AgencjaPTInfo AgencjaPT { get; set; }
        }
    }

    public class Wydzial : KadryModule.WydzialRow
    {
        public string Nazwa { get; set; }

        public override string ToString() => this.Nazwa;
    }

    public class Pracownik : ISessionable, IRow
    {
        public Pracownik(Session session, int id, string nazwa)
        {
            this.Session = session;
            this.ID = id;
            this.Nazwa = nazwa;
            this.Historia = new HistoriaPracownika(this);
            this.Czasy = new CzasyPracownika(this);
            KadryModule.GetInstance(session).Pracownicy.Add(this);
        }

        public Session Session { get; }

        public int ID { get; }

        public string Nazwa { get; }

        public HistoriaPracownika Historia { get; }

        /// <summary>The history record valid on the date.</summary>
        public PracHistoria this[Date data] => this.Historia[data];

        public CzasyPracownika Czasy { get; }

        public DniPracyPracownika DniPracy { get; } = new DniPracyPracownika();

        public List<Nieobecnosc> Nieobecnosci { get; } = new List<Nieobecnosc>();

        public List<Dodatek> Dodatki { get; } = new List<Dodatek>();

        public ElementyPracownika Elementy => new ElementyPracownika(this);

        public FeatureCollection Features { get; } = new FeatureCollection();

        public TabelaKursowa GetTabelaKursowa(Date data) => WalutyModule.GetInstance(this).Tabela;

        public override string ToString() => this.Nazwa;
    }

    public class HistoriaPracownika : IEnumerable<PracHistoria>
    {
        private readonly Pracownik pracownik;
        private readonly List<PracHistoria> zapisy = new List<PracHistoria>();

        internal HistoriaPracownika(Pracownik pracownik) => this.pracownik = pracownik;

        /// <summary>Adds a record valid from the given date (until the next record).</summary>
        public PracHistoria Dodaj(Date od, Etat etat)
        {
            var zapis = new PracHistoria(this.pracownik, od, etat);
            this.zapisy.Add(zapis);
            this.zapisy.Sort((a, b) => a.Od.CompareTo(b.Od));
            return zapis;
        }

        internal Date Do(PracHistoria zapis)
        {
            var i = this.zapisy.IndexOf(zapis);
            return i + 1 < this.zapisy.Count ? this.zapisy[i + 1].Od - 1 : Date.MaxValue;
        }

        /// <summary>The record valid on the date; a date before the first record gives the first record.</summary>
        public PracHistoria this[Date data] => this.zapisy.LastOrDefault(z => z.Od <= data) ?? this.zapisy.FirstOrDefault();

        public IEnumerable<PracHistoria> GetIntersectedRows(FromTo okres) => this.zapisy.Where(z => z.Aktualnosc.IsIntersected(okres)).ToList();

        public IEnumerator<PracHistoria> GetEnumerator() => this.zapisy.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public class PracHistoria : ISessionable
    {
        internal PracHistoria(Pracownik pracownik, Date od, Etat etat)
        {
            this.Pracownik = pracownik;
            this.Od = od;
            this.Etat = etat;
        }

        internal Date Od { get; }

        public Pracownik Pracownik { get; }

        public Session Session => this.Pracownik.Session;

        public FromTo Aktualnosc => new FromTo(this.Od, this.Pracownik.Historia.Do(this));

        public Etat Etat { get; }

        public NieobecnosciPracHistorii Nieobecnosci { get; } = new NieobecnosciPracHistorii();

        public StopienNiepelnospInfo StopienNiepelnosp { get; } = new StopienNiepelnospInfo();

        public WlascicielInfo Wlasciciel { get; } = new WlascicielInfo();
    }

    public class NieobecnosciPracHistorii
    {
        /// <summary>Months of the leave base for elements with small variations.</summary>
        public int PodstawaUrlopu { get; set; } = 3;

        /// <summary>Months of the leave base for elements with large variations.</summary>
        public int PodstawaUrlopuZmienne { get; set; } = 12;
    }

    public class StopienNiepelnospInfo
    {
        public StNiepełnosprawności Stopien { get; set; }
    }

    public class WlascicielInfo
    {
        public RodzajeObnizeniaPodstawZUS RodzajObnizeniaPodstawyZUS { get; set; }

        public decimal PodstawaSkładek { get; set; }

        public decimal PodstawaSkładekZUS(Date data, Log log) => this.PodstawaSkładek;
    }

    /// <summary>The employment terms: calendar, post size, grade and employment period.</summary>
    public class Etat
    {
        public Etat(Kalendarz kalendarz, Fraction wymiar, Zaszeregowanie zaszeregowanie, FromTo okresZatrudnienia)
        {
            this.Kalendarz = kalendarz;
            this.Wymiar = wymiar;
            this.Zaszeregowanie = zaszeregowanie;
            this.OkresZatrudnienia = okresZatrudnienia;
        }

        public Kalendarz Kalendarz { get; }

        public Fraction Wymiar { get; }

        public Zaszeregowanie Zaszeregowanie { get; }

        public FromTo OkresZatrudnienia { get; }

        public FromTo Okres => this.OkresZatrudnienia;

        public FromTo EfektywnyOkres => this.OkresZatrudnienia;

        /// <summary>The contract's daily norm: the calendar's, times the post size.</summary>
        public Time NormaDobowa => this.Kalendarz.NormaDobowa * (double)this.Wymiar;

        public Time NormaDobowaTygodniowa => this.NormaDobowa;

        public Time NormaTygodniowa => this.NormaDobowa * 5;

        public bool PracownikTymczasowy { get; set; }

        public bool WynagrodzenieAkordowe { get; set; }

        public Wydzial Wydzial { get; set; }
    }

    public class Zaszeregowanie : IRow
    {
        public Zaszeregowanie(Currency stawka, RodzajStawkiZaszeregowania rodzajStawki, Fraction wymiar, DefinicjaElementu element)
        {
            this.Stawka = stawka;
            this.RodzajStawki = rodzajStawki;
            this.Wymiar = wymiar;
            this.Element = element;
        }

        public int ID => 0;

        public Currency Stawka { get; }

        public RodzajStawkiZaszeregowania RodzajStawki { get; }

        public TypStawkiZaszeregowania TypStawki { get; set; }

        public Fraction Wymiar { get; }

        /// <summary>The pay element definition of the grade's salary.</summary>
        public DefinicjaElementu Element { get; }

        public Currency AktualnaStawka(Date data) => this.Stawka;
    }

    /// <summary>An employee's addition (a fixed amount linked to a pay element), with its history.</summary>
    public class Dodatek
    {
        private readonly List<DodatekHistoria> zapisy = new List<DodatekHistoria>();

        public void Dodaj(DefinicjaElementu element, Currency podstawa, FromTo okres) => this.zapisy.Add(new DodatekHistoria(element, podstawa, okres));

        public DodatekHistoriaIndexer Historia => new DodatekHistoriaIndexer(this);

        public class DodatekHistoriaIndexer
        {
            private readonly Dodatek dodatek;

            internal DodatekHistoriaIndexer(Dodatek dodatek) => this.dodatek = dodatek;

            /// <summary>The record valid on the date; one before the first record gives the first.</summary>
            public DodatekHistoria this[Date data] => this.dodatek.zapisy.LastOrDefault(z => z.Okres.From <= data) ?? this.dodatek.zapisy.FirstOrDefault();
        }
    }

    public class DodatekHistoria
    {
        internal DodatekHistoria(DefinicjaElementu element, Currency podstawa, FromTo okres)
        {
            this.Element = element;
            this.Podstawa = podstawa;
            this.Okres = okres;
        }

        public DefinicjaElementu Element { get; }

        public Currency Podstawa { get; }

        public FromTo Okres { get; }
    }

    public class CzasyPracownika
    {
        internal CzasyPracownika(Pracownik pracownik)
        {
            this.KalkPlanu = new KalkulatorPlanu(pracownik);
            this.pracownik = pracownik;
        }

        private readonly Pracownik pracownik;
        private KalkulatorPracy kalkPracy;

        public KalkulatorPlanu KalkPlanu { get; }

        public KalkulatorPracy KalkPracy => this.kalkPracy ?? (this.kalkPracy = new KalkulatorPracy(this.pracownik));

        public CzasDni Norma(FromTo okres) => this.KalkPlanu.Norma(okres);

        public CzasDni NormaNie(FromTo okres) => this.KalkPracy.NormaNie(okres);

        public CzasDni Praca(FromTo okres) => this.KalkPracy.Praca(okres);

        /// <summary>Time recorded in the zone over the period, and the days it was recorded on.</summary>
        public CzasDni Praca(FromTo okres, DefinicjaStrefy strefa) => okres
            .Select(d => this.pracownik.DniPracy[d]).Where(d => d != null)
            .Select(d => d.Strefy.Where(s => s.Definicja == strefa).Aggregate(Time.Zero, (t, s) => t + s.Czas))
            .Where(t => t > Time.Zero)
            .Aggregate(CzasDni.Empty, (suma, t) => suma + new CzasDni(t, 1));

        public CzasDni PracaRozliczana(FromTo okres) => this.KalkPracy.PracaRozliczana(okres);

        public IEnumerable<OkresNieobecności> Nieobecnosci(FromTo okres) => this.KalkPracy.Nieobecnosci(okres)
            .Select(n => new OkresNieobecności(this.KalkPlanu, n, okres)).ToList();
    }

    public class DniPracyPracownika
    {
        private readonly Dictionary<Date, DzienPracy> dni = new Dictionary<Date, DzienPracy>();

        public void Dodaj(DzienPracy dzien) => this.dni[dzien.Data] = dzien;

        /// <summary>The work recorded on the date, or null.</summary>
        public DzienPracy this[Date data] => this.dni.TryGetValue(data, out var dzien) ? dzien : null;

        public IEnumerable<DzienPracy> this[FromTo okres] => okres.Select(d => this[d]).Where(d => d != null).ToList();
    }

    /// <summary>The employee's pay elements whose period meets the given one.</summary>
    public class ElementyPracownika
    {
        private readonly Pracownik pracownik;

        internal ElementyPracownika(Pracownik pracownik) => this.pracownik = pracownik;

        public IEnumerable this[FromTo okres] => PlaceModule.GetInstance(this.pracownik).WypElementy.Wszystkie
            .Where(e => e.Pracownik == this.pracownik && e.Okres.IsIntersected(okres)).ToList();
    }
}

namespace Soneta.KadryPlace.Agencja
{
    /// <summary>A temporary-work agency's client department of a department.</summary>
    public class AgencjaPTInfo
    {
        public Soneta.Kadry.Wydzial WydziałKlienta { get; set; }
    }
}
