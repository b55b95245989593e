// Stand-in for the host's calendars, zone definitions and time-tracking module (Soneta.Kalend):
// plain data held in memory. Written from how the add-on uses it.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Kalend
{
    public enum TypDnia
    {
        Pracy = 0,
        Normalny = 0,
        Pracujący = 0,
        Wolny = 1,
        Święto = 2,
        Swieto2 = 2
    }

    public enum AlgorytmNorma
    {
        Nie = 0,
        Brak = 0,
        NT = 1,
        Planowa = 1,
        TNDO = 2,
        Soneta = 2,
        Czytaj = 3
    }

    public enum RozliczanieNadgodzin
    {
        Dopłata50 = 0,
        TylkoDobowe50 = 0,
        Odbiór50NaOsobnymLimicie = 1,
        DobowePowyżej1Roku = 1,
        Dopłata100 = 2,
        WszystkieN100 = 2
    }

    /// <summary>Balancing order of the period surplus: the parts after '_' in the order named.</summary>
    public enum BilansowanieNadgodzin
    {
        Brak,
        Bilansuj_50_100_SW,
        Bilansuj_100_50_SW,
        Bilansuj_SW_100_50
    }

    public class DefinicjaStrefy
    {
        public static readonly Guid N50 = new Guid("00000000-0000-0000-0000-000000000050");
        public static readonly Guid N100 = new Guid("00000000-0000-0000-0000-000000000100");
        public static readonly Guid NSW = new Guid("00000000-0000-0000-0000-0000000005a0");
        public static readonly Guid Nocne = new Guid("00000000-0000-0000-0000-00000000000d");

        public DefinicjaStrefy(string kod, string nazwa, bool wchodzi) : this(Guid.NewGuid(), kod, nazwa, wchodzi)
        {
        }

        public DefinicjaStrefy(Guid guid, string kod, string nazwa, bool wchodzi)
        {
            this.Guid = guid;
            this.Kod = kod;
            this.Nazwa = nazwa;
            this.Wchodzi = wchodzi;
        }

        public Guid Guid { get; }

        public string Kod { get; }

        public string Nazwa { get; }

        /// <summary>Whether the zone's time counts into work time.</summary>
        public bool Wchodzi { get; }

        public override string ToString() => this.Kod;
    }

    public class DefinicjeStrefTable
    {
        private readonly List<DefinicjaStrefy> definicje = new List<DefinicjaStrefy>();

        internal DefinicjeStrefTable()
        {
            this.Add(new DefinicjaStrefy(DefinicjaStrefy.N50, "N50", "Nadgodziny 50", false));
            this.Add(new DefinicjaStrefy(DefinicjaStrefy.N100, "N100", "Nadgodziny 100", false));
            this.Add(new DefinicjaStrefy(DefinicjaStrefy.NSW, "NSW", "Nadgodziny SW", false));
            this.Add(new DefinicjaStrefy(DefinicjaStrefy.Nocne, "NOC", "Praca w nocy", false));
        }

        public void Add(DefinicjaStrefy definicja) => this.definicje.Add(definicja);

        public DefinicjaStrefy this[Guid guid] => this.definicje.FirstOrDefault(d => d.Guid == guid);

        public WgKoduKey WgKodu => new WgKoduKey(this);

        public WgNazwyKey WgNazwy => new WgNazwyKey(this);

        public class WgKoduKey
        {
            private readonly DefinicjeStrefTable table;

            internal WgKoduKey(DefinicjeStrefTable table) => this.table = table;

            public SubTable<DefinicjaStrefy> this[string kod] => new SubTable<DefinicjaStrefy>(() => this.table.definicje.Where(d => d.Kod == kod).ToList());
        }

        public class WgNazwyKey
        {
            private readonly DefinicjeStrefTable table;

            internal WgNazwyKey(DefinicjeStrefTable table) => this.table = table;

            public DefinicjaStrefy this[string nazwa] => this.table.definicje.FirstOrDefault(d => d.Nazwa == nazwa);
        }
    }

    /// <summary>A calendar's overtime settings.</summary>
    public class NadgodzinyKalendarza
    {
        public bool Rozliczaj { get; set; } = true;

        public AlgorytmNorma AlgorytmDobowa { get; set; } = AlgorytmNorma.Soneta;

        public AlgorytmNorma AlgorytmTygodniowa { get; set; } = AlgorytmNorma.Brak;

        public BilansowanieNadgodzin Bilansowanie { get; set; } = BilansowanieNadgodzin.Bilansuj_50_100_SW;

        public RozliczanieNadgodzin Rozliczanie { get; set; } = RozliczanieNadgodzin.TylkoDobowe50;

        public Time Nadgodz50 { get; set; } = new Time(2, 0);

        public bool DoboweMiesiecznie { get; set; }

        /// <summary>Settlement period length in months.</summary>
        public int Okres { get; set; } = 1;

        public Date OdDnia { get; set; } = Date.Empty;

        public bool Rocznie { get; set; }

        public bool NieujemneBilansowanieOkresowe { get; set; }

        public bool SwiateczneMiesiecznie { get; set; }

        /// <summary>Whether the other settings settle overtime the same way.</summary>
        private bool ToSamo(NadgodzinyKalendarza inne) => inne != null && this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
            .All(p => Equals(p.GetValue(this), p.GetValue(inne)));
    }

    /// <summary>A calendar's night-work settings: the window from Od to Do and the daily limit.</summary>
    public class NocneKalendarza
    {
        public Time Od { get; set; } = new Time(22, 0);

        private Time koniec = new Time(6, 0);

        /// <summary>End of the window; one at or before Od (but not equal) ends on the next day.</summary>
        public Time Do
        {
            get => this.koniec < this.Od ? this.koniec + Time.Midnight : this.koniec;
            set => this.koniec = value;
        }

        public Time Limit { get; set; } = new Time(8, 0);

        public bool Rozliczaj { get; set; } = true;
    }

    public class KalendarzBase
    {
        public NadgodzinyKalendarza Nadgodziny { get; } = new NadgodzinyKalendarza();
    }

    public class Kalendarz : KalendarzBase, ISessionable
    {
        private readonly HashSet<Date> swieta = new HashSet<Date>();

        public Kalendarz(Session session, string nazwa)
        {
            this.Session = session;
            this.Nazwa = nazwa;
        }

        public Session Session { get; }

        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Nazwa { get; }

        /// <summary>The daily norm of a full-time post.</summary>
        public Time NormaDobowa { get; set; } = new Time(8, 0);

        public NocneKalendarza Nocne { get; } = new NocneKalendarza();

        public FeatureCollection Features { get; } = new FeatureCollection();

        public void DodajŚwięto(Date data) => this.swieta.Add(data);

        /// <summary>The week pattern: Monday to Friday working, Saturday free, Sunday and listed holidays off.</summary>
        internal DefinicjaDnia DzieńTygodnia(Date data)
        {
            if (this.swieta.Contains(data) || data.DayOfWeek == DayOfWeek.Sunday)
                return Soneta.Kalend.DefinicjaDnia.Święto;
            if (data.DayOfWeek == DayOfWeek.Saturday)
                return Soneta.Kalend.DefinicjaDnia.Wolny;
            return Soneta.Kalend.DefinicjaDnia.Pracy;
        }

        public override string ToString() => this.Nazwa;
    }

    public class DefinicjaDnia
    {
        internal static readonly DefinicjaDnia Pracy = new DefinicjaDnia("P", TypDnia.Pracy);
        internal static readonly DefinicjaDnia Wolny = new DefinicjaDnia("W", TypDnia.Wolny);
        internal static readonly DefinicjaDnia Święto = new DefinicjaDnia("S", TypDnia.Święto);

        private DefinicjaDnia(string kod, TypDnia typ)
        {
            this.Kod = kod;
            this.Typ = typ;
        }

        public string Kod { get; }

        public TypDnia Typ { get; }
    }

    public class KalendarzeTable
    {
        private readonly List<Kalendarz> kalendarze = new List<Kalendarz>();

        public void Add(Kalendarz kalendarz) => this.kalendarze.Add(kalendarz);

        /// <summary>The standard calendar: the first one added.</summary>
        public Kalendarz Standard => this.kalendarze.FirstOrDefault();

        public Kalendarz this[string nazwa] => this.kalendarze.FirstOrDefault(k => k.Nazwa == nazwa);
    }

    public class KalendConfig
    {
        public NadgodzinyConfig Nadgodziny { get; } = new NadgodzinyConfig();

        public NocneConfig Nocne { get; } = new NocneConfig();

        public class NadgodzinyConfig
        {
            public bool Dobowe100 { get; set; }

            public bool Nocne100 { get; set; }

            public bool PriorytetDobowychWDniWolne { get; set; }

            public bool PrzesunięcieTygodnia { get; set; }
        }

        public class NocneConfig
        {
            public bool Log { get; set; }
        }
    }

    public class KalendModule : Module
    {
        internal KalendModule(Session session) : base(session)
        {
        }

        public static KalendModule GetInstance(ISessionable session) => session.Session.Get<KalendModule>();

        public DefinicjeStrefTable DefinicjeStref { get; } = new DefinicjeStrefTable();

        public KalendarzeTable Kalendarze { get; } = new KalendarzeTable();

        public KalendConfig Config { get; } = new KalendConfig();
    }
}
