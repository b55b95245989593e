// Stand-in for the host's payroll module (Soneta.Place): definitions, payroll elements, components,
// stored leave bases and the payroll configuration, kept in memory. Written from how the add-on uses it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Config;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace Soneta.Place
{
    public class PlaceModule : Module
    {
        internal PlaceModule(Session session) : base(session)
        {
            this.Config = new ConfigNode(new CfgManager(session).Root);
            this.DefElementow = new DefElementowTable(this);
        }

        public static PlaceModule GetInstance(ISessionable session) => session.Session.Get<PlaceModule>();

        public ConfigNode Config { get; }

        public DefElementowTable DefElementow { get; }

        public WypElementyTable WypElementy { get; } = new WypElementyTable();

        public WypSkladnikiTable WypSkladniki => new WypSkladnikiTable(this.WypElementy);

        public PodstawyNieobecTable PodstawyNieobec { get; } = new PodstawyNieobecTable();

        public abstract class DefinicjaElementuRow
        {
            public AlgorytmElementu Algorytm { get; } = new AlgorytmElementu();
        }

        public abstract class WypElementRow
        {
            public DefinicjaElementu Definicja { get; protected set; }

            public PlaceModule Module { get; protected set; }
        }

        public abstract class PodstawaNieobecnosciRow
        {
            public Date DataWyplaty { get; set; }
        }

        /// <summary>A reversal of an element: the reversed side and the reversing one.</summary>
        public abstract class StornoElementuRow
        {
            public StornoStrona Stornowany { get; set; }

            public StornoStrona Stornujacy { get; set; }
        }

        public class StornoStrona
        {
            public YearMonth MiesiacDeklaracji { get; set; }
        }

        /// <summary>The payroll configuration, with its defaults.</summary>
        public class ConfigNode
        {
            internal ConfigNode(CfgNode root)
            {
                CfgNode Węzeł(string nazwa) => root.FindSubNode(nazwa, false) ?? root.AddNode(nazwa, CfgNodeType.Node);
                this.Wynagrodzenia = new WynagrodzeniaNode(Węzeł("Wynagrodzenia"));
                this.Zasiłki = new CfgNodeProxy(Węzeł("Zasiłki"));
                this.Wskaźniki = new CfgNodeProxy(Węzeł("Wskaźniki"));
            }

            public EtatNode Etat { get; } = new EtatNode();

            public NieobecnościNode Nieobecności { get; } = new NieobecnościNode();

            public WynagrodzeniaNode Wynagrodzenia { get; }

            public CfgNodeProxy Zasiłki { get; }

            public CfgNodeProxy Wskaźniki { get; }

            public class EtatNode
            {
                public bool OkresPodstawyUrlopuWgRodzajuStawki { get; set; }

                public bool OkresPodstawyUrlopuWgZatrAkordowego { get; set; }

                public bool WynagrodzenieDlaKażdejUmowyOPracę { get; set; }
            }

            public class WynagrodzeniaNode : CfgNodeProxy
            {
                internal WynagrodzeniaNode(CfgNode node) : base(node)
                {
                }

                public DateIndexedDecimal NajniższeWynagrodzenie { get; } = new DateIndexedDecimal();

                public DateIndexedDecimal MinimalnyDochódDeklarowany { get; } = new DateIndexedDecimal();

                public DateIndexedDecimal MinimalnyDochódRozpDział { get; } = new DateIndexedDecimal();
            }

            public class NieobecnościNode
            {
                public PomniejszeniaLeaf Pomniejszenia { get; } = new PomniejszeniaLeaf();

                public UrlopWypoczynkowyLeaf UrlopWypoczynkowy { get; } = new UrlopWypoczynkowyLeaf();

                public UrlopOkolicznościowyLeaf UrlopOkolicznościowy { get; } = new UrlopOkolicznościowyLeaf();

                public class PomniejszeniaLeaf
                {
                    public bool LiczWynagrodzeniaDla3030 { get; set; }
                }

                public class UrlopWypoczynkowyLeaf
                {
                    public bool WgCzasuPracy { get; set; } = true;

                    public bool WgDatyWypłaty { get; set; }

                    public bool WgDatyKursu { get; set; }

                    public bool PrzeliczajElementyWWalucie { get; set; }

                    public OdchyłkiWPodstawieUrlopu PrzeliczajOdchyłki { get; set; }

                    public bool TymczasowiCięcieZestawień { get; set; }

                    public bool TymczasowiKontrolaPomniejszeń { get; set; }

                    public bool TymczasowiNaDni { get; set; }

                    public bool TymczasowiOstatniOkres { get; set; }

                    public bool TymczasowiUwzględniajBieżącyMiesiąc { get; set; }

                    public bool TymczasowiWgDatyWypłaty { get; set; }
                }

                public class UrlopOkolicznościowyLeaf
                {
                    public bool WgDatyWypłaty { get; set; }

                    public bool WgDatyKursu { get; set; }

                    public bool ZawszeWgDni { get; set; }
                }
            }
        }
    }

    public static class StaticsPlaceModule
    {
        public static PlaceModule GetPlace(Session session) => PlaceModule.GetInstance(session);
    }

    /// <summary>Dated amounts of the payroll configuration; no job reaches them, so none are held and each reads 0.</summary>
    public class DateIndexedDecimal
    {
        public decimal this[Date data] => 0m;
    }

    public class DefElementowTable
    {
        private readonly PlaceModule module;
        private readonly List<DefinicjaElementu> definicje = new List<DefinicjaElementu>();

        internal DefElementowTable(PlaceModule module) => this.module = module;

        public void Add(DefinicjaElementu definicja) => this.definicje.Add(definicja);

        public DefinicjaElementu this[string nazwa] => this.definicje.FirstOrDefault(d => d.Nazwa == nazwa);

        /// <summary>Whether any definition is marked as varying a lot in amount.</summary>
        public bool ElementyOZnacznychWahaniachWysokości => this.definicje.Any(d => d.Nieobecnosci.WahaniaWysokosci);

        public WgKoduKey WgKodu => new WgKoduKey(this);

        /// <summary>The payroll functions that element scripts run on.</summary>
        public AlgorytmyPłacowe FunkcjePłacowe(WypElement element) => new AlgorytmyPłacowe();

        public class WgKoduKey
        {
            private readonly DefElementowTable table;

            internal WgKoduKey(DefElementowTable table) => this.table = table;

            public SubTable<DefinicjaElementu> this[RowCondition condition] => new SubTable<DefinicjaElementu>(() => this.table.definicje.Where(d => condition.Spełnia(d)).ToList());
        }
    }

    public class WypElementyTable
    {
        private readonly List<WypElement> elementy = new List<WypElement>();

        public void Add(WypElement element) => this.elementy.Add(element);

        internal IEnumerable<WypElement> Wszystkie => this.elementy;

        /// <summary>The employee's elements; in a period, those whose period meets it.</summary>
        public PracownikKey WgPracownik => new PracownikKey(this, (e, okres) => e.Okres.IsIntersected(okres));

        /// <summary>The employee's elements; in a period, those paid on a date in it.</summary>
        public PracownikKey WgDaty => new PracownikKey(this, (e, okres) => okres.Contains(e.Data));

        public class PracownikKey
        {
            private readonly WypElementyTable table;
            private readonly Func<WypElement, FromTo, bool> wOkresie;

            internal PracownikKey(WypElementyTable table, Func<WypElement, FromTo, bool> wOkresie)
            {
                this.table = table;
                this.wOkresie = wOkresie;
            }

            public SubTable<WypElement> this[Pracownik pracownik] => new SubTable<WypElement>(
                () => this.table.elementy.Where(e => e.Pracownik == pracownik).OrderBy(e => e.Okres.From).ToList(),
                (o, okres) => this.wOkresie((WypElement)o, okres));
        }
    }

    public class WypSkladnikiTable
    {
        private readonly WypElementyTable elementy;

        internal WypSkladnikiTable(WypElementyTable elementy) => this.elementy = elementy;

        public NieobecnoscKey WgNieobecnosc => new NieobecnoscKey(this);

        public class NieobecnoscKey
        {
            private readonly WypSkladnikiTable table;

            internal NieobecnoscKey(WypSkladnikiTable table) => this.table = table;

            /// <summary>The components of the elements paid for the absence.</summary>
            public SubTable this[Nieobecnosc nieobecnosc] => new SubTable<WypSkladnik>(() => this.table.elementy.Wszystkie
                .OfType<WypElementNieobecność>().Where(e => e.Nieobecność == nieobecnosc)
                .SelectMany(e => e.Skladniki).ToList());
        }
    }

    /// <summary>An employee's stored monthly bases of holiday pay.</summary>
    public class PodstawaWypoczynkowego : PlaceModule.PodstawaNieobecnosciRow
    {
        public PodstawaWypoczynkowego(Pracownik pracownik, YearMonth miesiąc)
        {
            this.Pracownik = pracownik;
            this.Miesiąc = miesiąc;
        }

        public Pracownik Pracownik { get; }

        public YearMonth Miesiąc { get; }

        public Time Praca { get; set; }

        public decimal WNominalnej { get; set; }

        public decimal WWyplaconejMale { get; set; }

        public decimal WWyplaconejZnaczne { get; set; }

        public decimal PrzeliczaneStawka { get; set; }

        public decimal PrzeliczaneMinimalne { get; set; }
    }

    public class PodstawyNieobecTable
    {
        private readonly List<PodstawaWypoczynkowego> podstawy = new List<PodstawaWypoczynkowego>();

        public void Add(PodstawaWypoczynkowego podstawa) => this.podstawy.Add(podstawa);

        /// <summary>
        /// The type argument is ignored in this stub, so a base of any type for the employee and
        /// month can match, unlike the host's table, which keys bases by type as well.
        /// </summary>
        public PodstawaWypoczynkowego this[Pracownik pracownik, TypyPodstawNieobecnosci typ, YearMonth miesiac] =>
            this.podstawy.FirstOrDefault(p => p.Pracownik == pracownik && p.Miesiąc == miesiac);

        /// <summary>In a period: the bases whose month starts in it.</summary>
        public PracTypKey WgPracownik => new PracTypKey(this, (p, okres) => okres.Contains(p.Miesiąc.FirstDay));

        /// <summary>In a period: the bases paid on a date in it.</summary>
        public PracTypKey WgDaty => new PracTypKey(this, (p, okres) => okres.Contains(p.DataWyplaty));

        public class PracTypKey
        {
            private readonly PodstawyNieobecTable table;
            private readonly Func<PodstawaWypoczynkowego, FromTo, bool> wOkresie;

            internal PracTypKey(PodstawyNieobecTable table, Func<PodstawaWypoczynkowego, FromTo, bool> wOkresie)
            {
                this.table = table;
                this.wOkresie = wOkresie;
            }

            /// <summary>
            /// As above, the type argument is ignored in this stub and every base of the employee
            /// is listed, unlike the host's key, which also filters by type.
            /// </summary>
            public SubTable this[Pracownik pracownik, TypyPodstawNieobecnosci typ] => new SubTable<PodstawaWypoczynkowego>(
                () => this.table.podstawy.Where(p => p.Pracownik == pracownik).OrderBy(p => p.Miesiąc).ToList(),
                (o, okres) => this.wOkresie((PodstawaWypoczynkowego)o, okres));
        }
    }
}
