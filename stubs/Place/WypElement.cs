// Stand-in for the host's payroll elements and their components (Soneta.Place): an element of an
// employee for a period with its value and components. Written from how the add-on uses it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace Soneta.Place
{
    public class WypElement : PlaceModule.WypElementRow, IRow, ISessionable
    {
        private static int następneId = 1;
        private readonly List<WypSkladnik> skladniki = new List<WypSkladnik>();

        public WypElement(DefinicjaElementu definicja, Pracownik pracownik, FromTo okres)
        {
            this.ID = następneId++;
            this.Definicja = definicja;
            this.Pracownik = pracownik;
            this.Module = PlaceModule.GetInstance(pracownik);
            this.Okres = okres;
            this.OkresListy = okres;
            this.Data = okres.To;
            this.RodzajZrodla = definicja.RodzajZrodla;
        }

        public int ID { get; }

        public Session Session => this.Pracownik.Session;

        public Pracownik Pracownik { get; }

        public PracHistoria PracHistoria => this.Pracownik[this.Okres.To];

        public FromTo Okres { get; }

        /// <summary>The period of the payroll list the element is paid on.</summary>
        public FromTo OkresListy { get; set; }

        /// <summary>The payment date.</summary>
        public Date Data { get; set; }

        public Date DataKursu => this.Data;

        public RodzajŹródłaWypłaty RodzajZrodla { get; set; }

        public IBazaZrodlaWyplaty BazaZrodla { get; set; }

        public decimal Wartosc { get; set; }

        /// <summary>The value the element would have without reductions (defaults to its value).</summary>
        public decimal? Nominalna { get; set; }

        public decimal WartośćNominalna => this.Nominalna ?? this.Wartosc;

        public bool RozliczenieStorna { get; set; }

        public PlaceModule.StornoElementuRow Storno { get; set; }

        public IEnumerable<WypSkladnik> Skladniki => this.skladniki;

        public WypSkladnikGłówny SkładnikGłówny => this.skladniki.OfType<WypSkladnikGłówny>().FirstOrDefault();

        public void Dodaj(WypSkladnik skladnik)
        {
            skladnik.Element = this;
            this.skladniki.Add(skladnik);
        }

        /// <summary>The components of the given kind.</summary>
        public IEnumerable this[RodzajSkładnikaWypłaty rodzaj] => this.skladniki.Where(s => s.Rodzaj == rodzaj).ToList();

        /// <summary>The component reducing the element for the absence, or null.</summary>
        public WypSkladnikPomniejszenie this[Nieobecnosc nieobecnosc] => this.skladniki.OfType<WypSkladnikPomniejszenie>().FirstOrDefault(s => s.Nieobecnosc == nieobecnosc);

        public DoubleCy PrzeliczNaPln(DoubleCy value) => value.Symbol == "PLN"
            ? value
            : new DoubleCy(this.Pracownik.GetTabelaKursowa(this.DataKursu).Kurs(Soneta.Waluty.WalutyModule.GetInstance(this).Waluty.WgSymbolu[value.Symbol], this.DataKursu, true).PrzeliczZ(value.Value), "PLN");

        public string ToLog() => $"{this.Definicja.Nazwa} {this.Okres} {this.Wartosc.ToString("0.00", CultureInfo.InvariantCulture)}";

        public override string ToString() => this.ToLog();
    }

    public class WypElementEtat : WypElement
    {
        public WypElementEtat(DefinicjaElementu definicja, Pracownik pracownik, FromTo okres) : base(definicja, pracownik, okres)
        {
        }
    }

    public class WypElementDodatekAutomatyczny : WypElement
    {
        public WypElementDodatekAutomatyczny(DefinicjaElementu definicja, Pracownik pracownik, FromTo okres) : base(definicja, pracownik, okres)
        {
        }
    }

    public class WypElementNieobecność : WypElement
    {
        public WypElementNieobecność(DefinicjaElementu definicja, Nieobecnosc nieobecność, FromTo okres) : base(definicja, nieobecność.Pracownik, okres)
        {
            this.Nieobecność = nieobecność;
            this.RodzajZrodla = RodzajŹródłaWypłaty.ElementNieobecnosci;
        }

        public Nieobecnosc Nieobecność { get; }
    }

    /// <summary>A component of a payroll element; the add-on writes its results into it.</summary>
    public class WypSkladnik : IRow
    {
        public WypSkladnik(FromTo okres) => this.Okres = okres;

        public int ID => 0;

        public WypElement Element { get; internal set; }

        public Session Session => this.Element.Session;

        public PlaceModule Module => this.Element.Module;

        public FromTo Okres { get; }

        public RodzajSkładnikaWypłaty Rodzaj { get; set; } = RodzajSkładnikaWypłaty.NormalnyZasadnicze;

        public DoubleCy Podstawa1 { get; set; }

        public DoubleCy Podstawa2 { get; set; }

        public Time Czas { get; set; } = Time.Zero;

        public int Dni { get; set; }

        public Percent Procent { get; set; } = new Percent(1);

        private decimal? wartosc;

        /// <summary>The set value, else hourly base × hours × percent plus daily base × days.</summary>
        public decimal Wartosc
        {
            get => this.wartosc ?? (((Currency)(this.Podstawa1 * this.Czas)).Value + ((Currency)(this.Podstawa2 * this.Dni)).Value) * this.Procent.Value;
            set => this.wartosc = value;
        }
    }

    public class WypSkladnikGłówny : WypSkladnik
    {
        public WypSkladnikGłówny(FromTo okres) : base(okres)
        {
        }

        public Date DataKursu => this.Element.DataKursu;

        public Currency WartoscCy => new Currency(this.Wartosc);
    }

    /// <summary>A component reducing the element for an absence (negative time and value).</summary>
    public class WypSkladnikPomniejszenie : WypSkladnik
    {
        public WypSkladnikPomniejszenie(FromTo okres, Nieobecnosc nieobecnosc) : base(okres) => this.Nieobecnosc = nieobecnosc;

        public Nieobecnosc Nieobecnosc { get; }

        public class Proporcjonalne : WypSkladnikPomniejszenie
        {
            public Proporcjonalne(FromTo okres, Nieobecnosc nieobecnosc) : base(okres, nieobecnosc)
            {
            }

            /// <summary>The part of the value falling on the reduced days, in proportion to calendar days.</summary>
            private double wartośćProporcjonalnie(decimal wartość, FromTo okres, FromTo pomniejszenie, bool flag) =>
                okres.Days == 0 ? 0.0 : (double)wartość * (pomniejszenie * okres).Days / okres.Days;
        }
    }

    public class WypSkladnikOdchyłka : WypSkladnik
    {
        public WypSkladnikOdchyłka(FromTo okres) : base(okres) => this.Rodzaj = RodzajSkładnikaWypłaty.OdchyłkaPłacowa;

        public class RozliczaneMinus : WypSkladnikOdchyłka
        {
            public RozliczaneMinus(FromTo okres) : base(okres)
            {
            }
        }
    }
}
