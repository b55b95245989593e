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

    public enum TypPodstawyUrlopu
    {
        Brak,
        Stala,
        SrednioMiesieczna,
        KwotaWyplaconaZNieobec,
        StawkaZaszeregowania,
        Obecna,
        ObecnaRozliczanieOkresowe,
        Wynagrodzenia3M,
        ZasadyWspolczynnikaUrlopu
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
