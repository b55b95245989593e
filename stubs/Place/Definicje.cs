// Stand-in for the host's payroll element definitions and their algorithm settings (Soneta.Place):
// plain settable data. Written from how the add-on uses it.
using System.Reflection;
using Soneta.Business;

namespace Soneta.Place
{
    public interface IBazaZrodlaWyplaty : IRow
    {
    }

    public interface IŻródłoWgDefinicji
    {
        bool WgDefinicji { get; }
    }

    public class DefinicjaElementu : PlaceModule.DefinicjaElementuRow, IRow
    {
        public DefinicjaElementu(int id, string nazwa)
        {
            this.ID = id;
            this.Nazwa = nazwa;
        }

        public int ID { get; }

        public string Nazwa { get; }

        public RodzajŹródłaWypłaty RodzajZrodla { get; set; } = RodzajŹródłaWypłaty.Etat;

        public InfoElementu Info { get; } = new InfoElementu();

        public DefinicjaNieobecnosciElementu Nieobecnosci { get; } = new DefinicjaNieobecnosciElementu();

        public OkresNaliczaniaInfo OkresNaliczania { get; } = new OkresNaliczaniaInfo();

        public ZaokraglenieInfo Zaokraglenie { get; } = new ZaokraglenieInfo();

        public override string ToString() => this.Nazwa;
    }

    public class AlgorytmElementu
    {
        /// <summary>Elements with a lower number are computed earlier.</summary>
        public int Priorytet { get; set; }

        public TypAlgorytmuElementu Typ { get; set; }

        public KorektaAlgorytmu Korekta { get; } = new KorektaAlgorytmu();

        public KreatorAlgorytmuInfo KreatorAlgorytmu { get; } = new KreatorAlgorytmuInfo();

        public JakUrlopWypoczynkowyInfo JakUrlopWypoczynkowy { get; } = new JakUrlopWypoczynkowyInfo();

        /// <summary>A payroll function of the element's script; the stand-in's elements have no script.</summary>
        public MethodInfo PobierzMetode(string name) => null;
    }

    public class KorektaAlgorytmu
    {
    }

    public class KreatorAlgorytmuInfo
    {
        public KorektaAlgorytmu Korekta { get; } = new KorektaAlgorytmu();

        public PodstawaAlgorytmuZa PodstawaZa { get; set; }
    }

    public class JakUrlopWypoczynkowyInfo
    {
        public bool StdOkresPodstawy { get; set; } = true;

        public int OkresPodstawy { get; set; } = 3;
    }

    public class InfoElementu
    {
        /// <summary>Whether the element is basic pay.</summary>
        public bool Zasadnicze { get; set; }
    }

    public class DefinicjaNieobecnosciElementu
    {
        public PodstawaUrlopu Urlop { get; } = new PodstawaUrlopu();

        public PodstawaEkwiwalentu Ekwiwalent { get; } = new PodstawaEkwiwalentu();

        /// <summary>Whether the element's amount varies a lot from month to month.</summary>
        public bool WahaniaWysokosci { get; set; }
    }

    /// <summary>How an element counts into a leave base.</summary>
    public class PodstawaUrlopu
    {
        public TypPodstawyUrlopu Typ { get; set; }

        public TypWspolczynnikaUrlopu WspolczynnikTyp { get; set; }

        public string WspolczynnikNazwa { get; set; }
    }

    public class PodstawaEkwiwalentu
    {
        public TypPodstawyUrlopu Typ { get; set; }

        public bool Dopelnienie { get; set; }
    }

    public class OkresNaliczaniaInfo
    {
        public TypOkresuNaliczania Typ { get; set; } = TypOkresuNaliczania.Miesiace;

        public int Ilosc { get; set; } = 1;
    }

    public class ZaokraglenieInfo
    {
        public bool Podstawa { get; set; }
    }
}
