// The start: does the host's part for the add-on and no more. It reads one input file (what the host
// would hold, the add-on's options and the jobs to run), builds the stand-in session from it, calls
// each job through the add-on's own classes as the host does, and prints what each job produced.
// Usage: dotnet run --project example -- example/sample.json
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using dorbenor.timetracking.place;
using dorbenor.timetracking.place.Enum;
using dorbenor.timetracking.place.Extender;
using dorbenor.timetracking.place.Model;
using dorbenor.timetracking.place.Nieobecnosci;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;

// Exactly one argument, the input file, is expected. Any other count prints the usage line to
// standard error and ends with exit code 2, before anything is read.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <input.json>");
    return 2;
}

// The Web defaults match property names without regard to case, so camelCase keys fill the
// PascalCase record parameters below. Disallowing unmapped members makes a misspelt key throw a
// JsonException instead of being silently dropped. That exception is raised outside every try
// block here, so it ends the run.
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
{
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true,
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
};
// Enums are read from their member names, for example an option value given as text rather than as
// a number.
json.Converters.Add(new JsonStringEnumConverter());
json.Converters.Add(new Tekst<Date>(Date.Parse));
json.Converters.Add(new Tekst<Time>(Time.Parse));
// Sizes are written as numerator/denominator. "3/4" splits on '/' into "3" and "4" and gives new
// Fraction(3, 4). A text without '/' makes the index [1] throw.
json.Converters.Add(new Tekst<Fraction>(s => new Fraction(int.Parse(s.Split('/')[0]), int.Parse(s.Split('/')[1]))));
// The whole file is read at once. Every section of Wejscie is optional, because each loop below
// falls back to an empty collection with ?? [].
var we = JsonSerializer.Deserialize<Wejscie>(File.ReadAllText(args[0]), json);

// The host's data.
var session = new Session();
// The modules are fetched from the one session, so every table filled below belongs to that
// session and is seen by the add-on's code later.
var kalend = KalendModule.GetInstance(session);
var place = PlaceModule.GetInstance(session);

// These lookups throw an ArgumentException naming the missing item. While the host data is built
// that exception is not caught and stops the run. Inside a job it is caught and printed for that
// job only.
DefinicjaElementu Def(string nazwa) => place.DefElementow[nazwa] ?? throw new ArgumentException($"no payroll element definition '{nazwa}'");
// Several zone definitions may share a code; the first one listed under it is taken.
DefinicjaStrefy Strefa(string kod) => kalend.DefinicjeStref.WgKodu[kod].FirstOrDefault() ?? throw new ArgumentException($"no zone definition '{kod}'");
Kalendarz Kal(string nazwa) => kalend.Kalendarze[nazwa] ?? throw new ArgumentException($"no calendar '{nazwa}'");
// Employees are found by a linear scan of the Kadry module's list, comparing ID.
Pracownik Prac(int id) => KadryModule.GetInstance(session).Pracownicy.FirstOrDefault(p => p.ID == id) ?? throw new ArgumentException($"no employee {id}");

// Zones, calendars and element definitions are registered before any employee. The employee loop
// resolves them by name through the lookups above, so that order is required. A zone without a
// name takes its code as its name.
foreach (var s in we.Strefy ?? [])
    kalend.DefinicjeStref.Add(new DefinicjaStrefy(s.Kod, s.Nazwa ?? s.Kod, s.Wchodzi));

foreach (var k in we.Kalendarze ?? [])
{
    var kal = new Kalendarz(session, k.Nazwa);
    // Each optional calendar setting uses the pattern value ?? current. An omitted setting keeps
    // the value the new Kalendarz already holds.
    kal.NormaDobowa = k.NormaDobowa ?? kal.NormaDobowa;
    // A calendar with no overtime section gets an all-null NadgodzinyWe, so every overtime setting
    // below keeps its default.
    var n = k.Nadgodziny ?? new NadgodzinyWe();
    var kn = kal.Nadgodziny;
    kn.Rozliczaj = n.Rozliczaj ?? kn.Rozliczaj;
    kn.AlgorytmDobowa = n.AlgorytmDobowa ?? kn.AlgorytmDobowa;
    kn.AlgorytmTygodniowa = n.AlgorytmTygodniowa ?? kn.AlgorytmTygodniowa;
    kn.Bilansowanie = n.Bilansowanie ?? kn.Bilansowanie;
    kn.Rozliczanie = n.Rozliczanie ?? kn.Rozliczanie;
    kn.Nadgodz50 = n.Nadgodz50 ?? kn.Nadgodz50;
    kn.DoboweMiesiecznie = n.DoboweMiesiecznie ?? kn.DoboweMiesiecznie;
    kn.Okres = n.Okres ?? kn.Okres;
    kn.OdDnia = n.OdDnia ?? kn.OdDnia;
    kn.Rocznie = n.Rocznie ?? kn.Rocznie;
    kn.NieujemneBilansowanieOkresowe = n.NieujemneBilansowanieOkresowe ?? kn.NieujemneBilansowanieOkresowe;
    kn.SwiateczneMiesiecznie = n.SwiateczneMiesiecznie ?? kn.SwiateczneMiesiecznie;
    var noc = k.Nocne ?? new NocneWe();
    kal.Nocne.Od = noc.Od ?? kal.Nocne.Od;
    kal.Nocne.Do = noc.Do ?? kal.Nocne.Do;
    kal.Nocne.Limit = noc.Limit ?? kal.Nocne.Limit;
    kal.Nocne.Rozliczaj = noc.Rozliczaj ?? kal.Nocne.Rozliczaj;
    // Calendar features are stored as booleans without a date, so each one holds from the earliest
    // date on.
    foreach (var (cecha, wartosc) in k.Cechy ?? [])
        kal.Features.Set(cecha, wartosc);
    foreach (var swieto in k.Swieta ?? [])
        kal.DodajŚwięto(swieto);
    // The calendar is added to the module only after it is fully configured.
    kalend.Kalendarze.Add(kal);
}

foreach (var d in we.DefinicjeElementow ?? [])
{
    // Zasadnicze, Priorytet and WahaniaWysokosci are non-nullable in the input record. If omitted,
    // they are written as false or 0 rather than keeping the definition's own default.
    // RodzajZrodla, TypAlgorytmu and the holiday settings are nullable and keep the defaults when
    // absent.
    var def = new DefinicjaElementu(d.Id, d.Nazwa);
    def.RodzajZrodla = d.RodzajZrodla ?? def.RodzajZrodla;
    def.Info.Zasadnicze = d.Zasadnicze;
    def.Algorytm.Priorytet = d.Priorytet;
    def.Algorytm.Typ = d.TypAlgorytmu ?? def.Algorytm.Typ;
    def.Nieobecnosci.WahaniaWysokosci = d.WahaniaWysokosci;
    var u = d.Urlop ?? new UrlopWe();
    def.Nieobecnosci.Urlop.Typ = u.Typ ?? def.Nieobecnosci.Urlop.Typ;
    def.Nieobecnosci.Urlop.WspolczynnikTyp = u.WspolczynnikTyp ?? def.Nieobecnosci.Urlop.WspolczynnikTyp;
    def.Nieobecnosci.Urlop.WspolczynnikNazwa = u.WspolczynnikNazwa ?? def.Nieobecnosci.Urlop.WspolczynnikNazwa;
    place.DefElementow.Add(def);
}

foreach (var p in we.Pracownicy ?? [])
{
    var prac = new Pracownik(session, p.Id, p.Nazwa);
    foreach (var h in p.Historia ?? [])
    {
        // An omitted working-time size means a full post. The same size is used both for the pay
        // grade and for the post.
        var wymiar = h.Wymiar ?? Fraction.Full;
        // The rate's element definition must already exist, otherwise Def throws.
        var zaszeregowanie = new Zaszeregowanie(new Currency(h.Stawka), h.RodzajStawki, wymiar, Def(h.ElementStawki));
        // Employment starts at ZatrudnionyOd, or at the history entry's own start date when that
        // is omitted. It runs to ZatrudnionyDo, or without an end (Date.MaxValue).
        var zatrudnienie = new FromTo(h.ZatrudnionyOd ?? h.Od, h.ZatrudnionyDo ?? Date.MaxValue);
        // The disability degree is set on the history entry that Dodaj returns. The input field is
        // non-nullable, so an omitted value gives the enum's default.
        prac.Historia.Dodaj(h.Od, new Etat(Kal(h.Kalendarz), wymiar, zaszeregowanie, zatrudnienie)).StopienNiepelnosp.Stopien = h.Niepelnosprawnosc;
    }
    foreach (var d in p.DniPracy ?? [])
    {
        // A work day collects its zones before it is added to the employee. Each zone must name an
        // existing zone definition.
        var dzien = new DzienPracy(d.Data);
        foreach (var s in d.Strefy ?? [])
            dzien.Dodaj(new StrefaPracy(Strefa(s.Strefa), s.Od, s.Czas));
        prac.DniPracy.Dodaj(dzien);
    }
    foreach (var n in p.Nieobecnosci ?? [])
    {
        // Every absence gets its own new definition object carrying the given name. Later lookups,
        // such as the holiday-pay jobs, therefore match absences by definition name, not by
        // object.
        var definicja = new DefinicjaNieobecnosci(n.Definicja);
        definicja.Pomniejszenie = n.Pomniejszenie ?? definicja.Pomniejszenie;
        // An absence without a time gets Time.Empty.
        prac.Nieobecnosci.Add(new Nieobecnosc(prac, definicja, new FromTo(n.Od, n.Do), n.Czas ?? Time.Empty));
    }
    foreach (var d in p.Dodatki ?? [])
    {
        // Each listed addition becomes a separate Dodatek holding one entry. An omitted end date
        // leaves it open (Date.MaxValue).
        var dodatek = new Dodatek();
        dodatek.Dodaj(Def(d.Element), new Currency(d.Kwota), new FromTo(d.Od, d.Do ?? Date.MaxValue));
        prac.Dodatki.Add(dodatek);
    }
    foreach (var e in p.Elementy ?? [])
        place.WypElementy.Add(new WypElement(Def(e.Definicja), prac, new FromTo(e.Od, e.Do)) { Wartosc = e.Wartosc, Nominalna = e.Nominalna });
}

// The add-on's options, written through its extender as the host's options page does.
var opcje = new TimeTrackingPlaceExtender { Session = session }.TimeTrackinPlaceConfig;
// An option is written only when the input has an Opcje section and that option is present.
// Otherwise the extender's current value is left alone.
if (we.Opcje?.NadgodzinyRodzajRozliczen is RodzajRozliczen rodzaj)
    opcje.NadgodzinyRodzajRozliczen = rodzaj;
if (we.Opcje?.NocneRozliczenie is NocneRozliczenie nocne)
    opcje.NocneRozliczenie = nocne;
if (we.Opcje?.NadgodzinySobotaRozliczenie is NadgodzinySobotaRozliczenie sobota)
    opcje.NadgodzinySobotaRozliczenie = sobota;

// The rows of additions counted into the base, each added and saved as the host's list does.
foreach (var r in we.DodatkiPodstawa ?? [])
{
    // The optional ElementWliczany is resolved only when given; both names must exist as element
    // definitions.
    var wiersz = new DodatekPodstawa(Def(r.ElementWyplaty));
    if (r.ElementWliczany != null)
        wiersz.ElementWliczany = Def(r.ElementWliczany);
    // Each row is added and then saved on its own, so a refusal is reported against the row that
    // caused it. Only BusException is caught here; any other exception from Save ends the run.
    TimeTrackingPlaceModule.GetInstance(session).DodatkiPodstawa.AddRow(wiersz);
    try
    {
        session.Save();
        Console.WriteLine($"row '{r.ElementWyplaty}' <- '{r.ElementWliczany ?? "(none)"}': saved");
    }
    catch (BusException e)
    {
        Console.WriteLine($"row '{r.ElementWyplaty}' <- '{r.ElementWliczany ?? "(none)"}': refused: {e.Message}");
    }
}

// The jobs.
foreach (var z in we.Zadania ?? [])
{
    // A blank line separates jobs. The header lists only the job parts the input gave.
    Console.WriteLine();
    var opis = new List<string> { Opis(z.Zadanie) };
    // Pracownik 0 and a start date equal to Date.Empty are taken as "not given".
    if (z.Pracownik != 0)
        opis.Add($"employee {z.Pracownik}");
    if (z.Od != Date.Empty)
        opis.Add($"{z.Od}..{z.Do}");
    if (z.Element != null)
        opis.Add($"element '{z.Element}'");
    if (z.Nieobecnosc != null)
        opis.Add($"absence '{z.Nieobecnosc}'");
    Console.WriteLine($"{z.Zadanie}: {string.Join(", ", opis)}");
    // Any exception from a job, including an unknown job name or a missing lookup, is printed. The
    // loop then goes on to the next job.
    try
    {
        switch (z.Zadanie)
        {
            case "TimeTrackinPlaceConfig":
            {
                // The options are read back through a fresh extender on the same session. This
                // shows the values the options section wrote, or the defaults.
                var c = new TimeTrackingPlaceExtender { Session = session }.TimeTrackinPlaceConfig;
                Console.WriteLine($"  NadgodzinyRodzajRozliczen   {c.NadgodzinyRodzajRozliczen}");
                Console.WriteLine($"  NocneRozliczenie            {c.NocneRozliczenie}");
                Console.WriteLine($"  NadgodzinySobotaRozliczenie {c.NadgodzinySobotaRozliczenie}");
                break;
            }
            case "DodatkiPodstawa":
            {
                // The definition extension is given the session, a new Login and the named element
                // definition. Its view lists the rows for that definition.
                var rozszerzenie = new DefinicjaElementuTimeTracking { Session = session, Login = new Login(), DefinicjaElementu = Def(z.Element) };
                var widok = rozszerzenie.DodatkiPodstawaView().GetView();
                Console.WriteLine($"  rows ({widok.Count}):");
                foreach (DodatekPodstawa w in widok)
                    Console.WriteLine($"    {w.ElementWyplaty} <- {w.ElementWliczany}");
                // The choice list for ElementWliczany is requested only from the first row in the
                // view. With no rows, the list stays null and a note is printed instead.
                var pierwszy = widok.Cast<DodatekPodstawa>().FirstOrDefault();
                var lista = (View)pierwszy?.GetListElementWliczany();
                Console.WriteLine(lista == null
                    ? "  choice list for ElementWliczany: (no row of this definition to ask)"
                    : $"  choice list for ElementWliczany ({lista.Count}): {string.Join(", ", lista.Cast<object>())}");
                break;
            }
            case "WyliczWynagrodzenie50" or "WyliczWynagrodzenie100" or "WyliczWynagrodzenieOdchylki"
                or "WyliczWynagrodzenieNadgodzinyBezDoplaty" or "WyliczWynagrodzenieNocne" or "PotracenieWyjsciePrywatne":
            {
                var okres = new FromTo(z.Od, z.Do);
                // The private-exit deduction is given a WypElementDodatekAutomatyczny, because its
                // method takes that type (see the cast below). Every other job uses a plain
                // WypElement.
                var element = z.Zadanie == "PotracenieWyjsciePrywatne"
                    ? new WypElementDodatekAutomatyczny(Def(z.Element), Prac(z.Pracownik), okres)
                    : new WypElement(Def(z.Element), Prac(z.Pracownik), okres);
                // The element joins the module's element list and receives one component covering
                // the whole job period. This happens before the calculation runs.
                place.WypElementy.Add(element);
                var skladnik = new WypSkladnik(okres);
                element.Dodaj(skladnik);
                // Each method takes the component by ref and so may replace it. Pisz prints
                // whatever the variable holds after the call.
                switch (z.Zadanie)
                {
                    case "WyliczWynagrodzenie50": WynagrodzienieNadgodziny.WyliczWynagrodzenie50(ref skladnik, element); break;
                    case "WyliczWynagrodzenie100": WynagrodzienieNadgodziny.WyliczWynagrodzenie100(ref skladnik, element); break;
                    case "WyliczWynagrodzenieOdchylki": WynagrodzienieNadgodziny.WyliczWynagrodzenieOdchylki(ref skladnik, element); break;
                    case "WyliczWynagrodzenieNadgodzinyBezDoplaty": WynagrodzienieNadgodziny.WyliczWynagrodzenieNadgodzinyBezDoplaty(ref skladnik, element); break;
                    case "WyliczWynagrodzenieNocne": WynagrodzenieNocne.WyliczWynagrodzenieNocne(ref skladnik, element); break;
                    case "PotracenieWyjsciePrywatne": WyjsciaPrywatne.PotracenieWyjsciePrywatne(ref skladnik, (WypElementDodatekAutomatyczny)element); break;
                }
                Pisz(skladnik);
                break;
            }
            case "JakUrlopWyp" or "JakUrlopOkol":
            {
                var okres = new FromTo(z.Od, z.Do);
                var pracownik = Prac(z.Pracownik);
                // The first absence of this employee is taken whose definition name matches and
                // whose range overlaps the job period. Without one, an ArgumentException ends this
                // job.
                var nieobecnosc = pracownik.Nieobecnosci.FirstOrDefault(n => n.Definicja.Nazwa == z.Nieobecnosc && n.Okres.IsIntersected(okres))
                    ?? throw new ArgumentException($"employee {z.Pracownik} has no absence '{z.Nieobecnosc}' in {okres}");
                var element = new WypElementNieobecność(Def(z.Element), nieobecnosc, okres);
                place.WypElementy.Add(element);
                // As the host gives an absence element's component: the absence's days within the element's period.
                var skladnik = new WypSkladnik(nieobecnosc.Okres.Intersection(okres));
                element.Dodaj(skladnik);
                // "JakUrlopWyp" selects the holiday-pay algorithm. "JakUrlopOkol", the only other
                // name that reaches here, selects the occasional-leave one.
                AlgorytmBase algorytm = z.Zadanie == "JakUrlopWyp" ? new JakUrlopWyp(pracownik) : new JakUrlopOkol(pracownik);
                // Podstawa runs before Wartosc on the same element and component, and its own
                // result is not kept here. The value from Wartosc is stored on the component
                // before printing.
                algorytm.Podstawa(element, skladnik);
                skladnik.Wartosc = algorytm.Wartosc(element, skladnik).Value;
                Pisz(skladnik);
                break;
            }
            default:
                // The header was already printed with "?" as its description. This exception is
                // then caught and printed like any other job failure.
                throw new ArgumentException($"unknown job '{z.Zadanie}'");
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"  error ({e.GetType().Name}): {e.Message}");
    }
}
// The run ends with 0 even when jobs failed; failures are only printed.
return 0;

// Maps each job name to the description shown in the header. Any other name gives "?".
static string Opis(string zadanie) => zadanie switch
{
    "TimeTrackinPlaceConfig" => "settlement options",
    "DodatkiPodstawa" => "additions counted into the base",
    "WyliczWynagrodzenie50" => "overtime pay 50%",
    "WyliczWynagrodzenie100" => "overtime pay 100%",
    "WyliczWynagrodzenieOdchylki" => "pay for deviation hours",
    "WyliczWynagrodzenieNadgodzinyBezDoplaty" => "overtime without premium",
    "WyliczWynagrodzenieNocne" => "night work pay",
    "PotracenieWyjsciePrywatne" => "deduction for private exits",
    "JakUrlopWyp" => "holiday pay",
    "JakUrlopOkol" => "occasional leave pay",
    _ => "?",
};

// Prints the component's fields after a calculation. Wartosc is shown with two decimals, the
// others in their default text form.
static void Pisz(WypSkladnik s)
{
    Console.WriteLine($"  Podstawa1 {s.Podstawa1}");
    Console.WriteLine($"  Podstawa2 {s.Podstawa2}");
    Console.WriteLine($"  Procent   {s.Procent}");
    Console.WriteLine($"  Czas      {s.Czas}");
    Console.WriteLine($"  Dni       {s.Dni}");
    Console.WriteLine($"  Wartosc   {s.Wartosc:0.00}");
}

/// <summary>Reads a host value type from its text (dates yyyy-MM-dd, times H:mm, sizes n/d).</summary>
internal class Tekst<T>(Func<string, T> parse) : JsonConverter<T>
{
    /// <summary>
    /// The token's text goes whole to the parse function given at construction. A token that is not
    /// a string makes GetString throw.
    /// </summary>
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => parse(reader.GetString());

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
}

// The input file (see README, "The start (example)").
internal record Wejscie(List<StrefaWe> Strefy, List<KalendarzWe> Kalendarze, List<DefinicjaWe> DefinicjeElementow, List<PracownikWe> Pracownicy,
    OpcjeWe Opcje, List<WierszWe> DodatkiPodstawa, List<ZadanieWe> Zadania);
/// <summary>
/// Wchodzi is non-nullable, so a zone that omits it is registered with false.
/// </summary>
internal record StrefaWe(string Kod, string Nazwa, bool Wchodzi);
internal record KalendarzWe(string Nazwa, Time? NormaDobowa, NadgodzinyWe Nadgodziny, NocneWe Nocne, Dictionary<string, bool> Cechy, List<Date> Swieta);
/// <summary>
/// Every parameter defaults to null. A parameterless NadgodzinyWe is therefore an "all unset"
/// value, used when a calendar has no overtime section.
/// </summary>
internal record NadgodzinyWe(bool? Rozliczaj = null, AlgorytmNorma? AlgorytmDobowa = null, AlgorytmNorma? AlgorytmTygodniowa = null,
    BilansowanieNadgodzin? Bilansowanie = null, RozliczanieNadgodzin? Rozliczanie = null, Time? Nadgodz50 = null, bool? DoboweMiesiecznie = null,
    int? Okres = null, Date? OdDnia = null, bool? Rocznie = null, bool? NieujemneBilansowanieOkresowe = null, bool? SwiateczneMiesiecznie = null);
internal record NocneWe(Time? Od = null, Time? Do = null, Time? Limit = null, bool? Rozliczaj = null);
/// <summary>
/// Id and Priorytet default to 0 when omitted. Only RodzajZrodla, TypAlgorytmu and Urlop may be
/// absent without overriding the definition's own settings.
/// </summary>
internal record DefinicjaWe(int Id, string Nazwa, RodzajŹródłaWypłaty? RodzajZrodla, bool Zasadnicze, int Priorytet, TypAlgorytmuElementu? TypAlgorytmu,
    UrlopWe Urlop, bool WahaniaWysokosci);
internal record UrlopWe(TypPodstawyUrlopu? Typ = null, TypWspolczynnikaUrlopu? WspolczynnikTyp = null, string WspolczynnikNazwa = null);
internal record PracownikWe(int Id, string Nazwa, List<HistoriaWe> Historia, List<DzienWe> DniPracy, List<NieobecnoscWe> Nieobecnosci,
    List<DodatekWe> Dodatki, List<ElementWe> Elementy);
/// <summary>
/// Wymiar, ZatrudnionyOd and ZatrudnionyDo are optional. Stawka, RodzajStawki and Niepelnosprawnosc
/// fall to their type defaults when omitted.
/// </summary>
internal record HistoriaWe(Date Od, string Kalendarz, Fraction? Wymiar, decimal Stawka, RodzajStawkiZaszeregowania RodzajStawki, string ElementStawki,
    StNiepełnosprawności Niepelnosprawnosc, Date? ZatrudnionyOd, Date? ZatrudnionyDo);
internal record DzienWe(Date Data, List<StrefaPracyWe> Strefy);
internal record StrefaPracyWe(string Strefa, Time Od, Time Czas);
internal record NieobecnoscWe(string Definicja, Date Od, Date Do, Time? Czas, RodzajPomniejszenia? Pomniejszenie);
internal record DodatekWe(string Element, decimal Kwota, Date Od, Date? Do);
internal record ElementWe(string Definicja, Date Od, Date Do, decimal Wartosc, decimal? Nominalna);
internal record OpcjeWe(RodzajRozliczen? NadgodzinyRodzajRozliczen, NocneRozliczenie? NocneRozliczenie, NadgodzinySobotaRozliczenie? NadgodzinySobotaRozliczenie);
internal record WierszWe(string ElementWyplaty, string ElementWliczany);
/// <summary>
/// Only Zadanie is needed by every job. Pracownik, the dates, Element and Nieobecnosc are used by
/// the jobs that read them.
/// </summary>
internal record ZadanieWe(string Zadanie, int Pracownik, Date Od, Date Do, string Element, string Nieobecnosc);
