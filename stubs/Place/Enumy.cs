// Stand-in for the host's payroll enumerations (Soneta.Place): every name the add-on uses.
namespace Soneta.Place
{
    public enum RodzajŹródłaWypłaty
    {
        Etat,
        Dodatek,
        ElementNieobecnosci,
        NieobecnośćKlęsk,
        NieobecnośćMedyczna100
    }

    public enum RodzajSkładnikaWypłaty
    {
        WynagrodzWynagrodzenie,
        WynagrodzenieZaLiczbyNormatywne,
        SkładnikWprowadzanyW1h,
        SkładnikWprowadzanyWDniach,
        SkładnikWprowadzanyWPełnychGodzinach,
        SkładnikWprowadzanyKumulatywny,
        NormalnyZasadnicze,
        Dodatkowy,
        Rozliczane,
        MałyZUS,
        Korekta,
        OdchyłkaPłacowa,
        KosztySamochodu,
        Skladka,
        Akordy
    }

    public enum RodzajPomniejszenia
    {
        Brak,
        WgZaszeregowania,
        ParametryNieobecności,
        PominUnormowaniaDniDoPodstawy
    }

    public enum TypAlgorytmuElementu
    {
        Zwykły,
        Urlop
    }

    public enum TypOkresuNaliczania
    {
        Miesiace,
        Raz,
        Dni
    }

    /// <summary>
    /// How an element counts into a leave base. The two code generations of the add-on name the same
    /// values differently; names for one value share it (the pairs are treated alike by the parallel
    /// code): at nominal value with its deviations averaged, averaged with the coefficient type (zero
    /// with a constant one), averaged at the value paid, by the grade's rate kind and coefficient.
    /// </summary>
    public enum TypPodstawyUrlopu
    {
        Brak = 0,
        Stala = 1,
        ObecnaRozliczanieOkresowe = 1,
        SrednioMiesieczna = 2,
        Obecna = 2,
        KwotaWyplaconaZNieobec = 3,
        Wynagrodzenia3M = 3,
        StawkaZaszeregowania = 4,
        ZasadyWspolczynnikaUrlopu = 4
    }

    public enum TypWspolczynnikaUrlopu
    {
        Brak,
        Stala = 1,
        StalaWartosc = 1,
        StawkaMinimalnegoWynagrodzenia,
        StawkaMiesięczna,
        NajniższeWynagrodzenieLubStawka,
        ZasadniczeNominalneWynagrodzenie,
        RodzajStawkiZaszeregowania,
        NajnizszeMinimalnegoWynagrodzenia,
        WspolczynnikCfg,
        WspolczynnikCfgZasiłki,
        WspolczynnikCfgWskaźniki
    }

    public enum TypyPodstawNieobecnosci
    {
        UrlopWypoczynkowy
    }

    public enum OdchyłkiWPodstawieUrlopu
    {
        Brak,
        PrzeliczWsp
    }

    public enum PodstawaAlgorytmuZa
    {
        PodstawaGodziny,
        PodstawaDnia
    }
}
